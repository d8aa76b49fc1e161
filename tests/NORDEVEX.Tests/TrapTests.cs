using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using UnityEngine;
using Xunit;

public class TrapTests
{
    [Fact]
    public void TrapCountRollsEveryValueOfItsLevelRangeAndUnlistedLevelsUseTheLastRange()
    {
        var manifest = ScriptableObject.CreateInstance<TrapDataManifest>();
        manifest.trapCountRange = new List<TrapDataManifest.TrapCountRange>
        {
            new() { level = 1, trapMin = 2, trapMax = 4 },
            new() { level = 2, trapMin = 7, trapMax = 7 },
        };

        var rolls = Enumerable.Range(0, 300).Select(_ => manifest.GetTrapCount(1)).ToHashSet();

        Assert.Equal(new HashSet<int> { 2, 3, 4 }, rolls);
        Assert.Equal(7, manifest.GetTrapCount(9));
    }
}
