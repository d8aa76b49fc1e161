using System.Collections.Generic;
using NORDEVEX;
using Unity.Collections;
using UnityEngine;

// Global helpers shared by the whole game.
public static class RGUtility
{
    // The four neighbours of a grid cell, and the four diagonal ones.
    public static readonly Vector2Int[] Directions4 = { Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left };
    public static readonly Vector2Int[] Directions4Diagonal = { new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 1) };

    // The keyed tiered value of an item's secondary stats, as InventoryItemData.GetKeyedTieredValue.
    public static bool GetKeyedTieredValue(this List<KeyedTieredValue> values, ItemRarity rarity, ItemStatID key, out float value)
        => InventoryItemData.GetKeyedTieredValue(values, rarity, key, out value);

    // Up to count distinct entries of list in random order; list is left as it was.
    public static List<T> RandomPick<T>(this URandom uRandom, List<T> list, int count)
    {
        var pool = new List<T>(list);
        var result = new List<T>();
        for (var i = 0; i < count && pool.Count > 0; i++)
        {
            var index = uRandom.Next(0, pool.Count);
            result.Add(pool[index]);
            pool[index] = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
        }

        return result;
    }

    public static List<T> Pick<T>(this List<T> list, int count, URandom uRandom)
    {
        return RandomPick(uRandom, list, count);
    }

    public static void ClearChildren(this Transform transform, bool immediate = false)
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i).gameObject;
            if (immediate) Object.DestroyImmediate(child);
            else Object.Destroy(child);
        }
    }

    // The first descendant named name, nearest levels first (null when there is none).
    public static Transform FindDeepChild(Transform parent, string name)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            foreach (Transform child in current)
            {
                if (child.name == name) return child;
                queue.Enqueue(child);
            }
        }

        return null;
    }

    public static RectTransform GetAsRect(this Transform transform) => transform as RectTransform;

    // A random point on the ground plane around origin, between minRadius and maxRadius from it.
    public static Vector3 RandomPositionNearby(Vector3 origin, float maxRadius, float minRadius = 0f)
    {
        var angle = Random.Range(0f, 2f * Mathf.PI);
        var radius = Random.Range(minRadius, maxRadius);
        return origin + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
    }

    public static Vector3Int ToRounded(this Vector3 vector)
    {
        return Vector3Int.RoundToInt(vector);
    }

    // One random entry of list (default when it is empty).
    public static T Pick<T>(this IList<T> list, URandom uRandom = null)
    {
        if (list == null || list.Count == 0) return default;
        return list[uRandom != null ? uRandom.Next(0, list.Count) : Random.Range(0, list.Count)];
    }

    // "RRGGBB" for rich-text colour tags.
    public static string ColorToHex(this Color color)
    {
        Color32 c = color;
        return $"{c.r:X2}{c.g:X2}{c.b:X2}";
    }

    // One power-up per stat, values summed, in first-seen order.
    public static List<Powerup> MergePowerUps(this List<Powerup> powerUps)
    {
        var merged = new List<Powerup>();
        foreach (var powerUp in powerUps)
        {
            var same = merged.Find(x => x.powerupStatID == powerUp.powerupStatID);
            if (same != null) same.value += powerUp.value;
            else merged.Add(new Powerup { powerupStatID = powerUp.powerupStatID, value = powerUp.value });
        }

        return merged;
    }

    public static List<ItemPowerUp> MergePowerUps(this List<ItemPowerUp> powerUps)
    {
        var merged = new List<ItemPowerUp>();
        foreach (var powerUp in powerUps)
        {
            var same = merged.Find(x => x.itemStatID == powerUp.itemStatID);
            if (same != null) same.value += powerUp.value;
            else merged.Add(new ItemPowerUp { itemStatID = powerUp.itemStatID, value = powerUp.value });
        }

        return merged;
    }

    // True with probability chance (0..1).
    public static bool Chancef(float chance)
    {
        return Random.value < chance;
    }

    // True with probability chance given in percent (0..100).
    public static bool Chance(float chance)
    {
        return Random.value * 100f < chance;
    }

    public static T Pick<T>(this NativeList<T> list) where T : unmanaged
    {
        return list.PickIndex(out _);
    }

    public static T PickIndex<T>(this NativeList<T> list, out int index) where T : unmanaged
    {
        index = list.Length > 0 ? Random.Range(0, list.Length) : -1;
        return index >= 0 ? list[index] : default;
    }

    // Up to count distinct entries of list in random order.
    public static List<T> RandomTake<T>(this NativeList<T> list, int count, URandom uRandom) where T : unmanaged
    {
        var pool = new List<T>(list.Length);
        foreach (var item in list) pool.Add(item);
        return uRandom.RandomPick(pool, count);
    }

    // In place, every order equally likely.
    public static void Shuffle<T>(URandom uRandom, List<T> list)
    {
        for (var i = list.Count - 1; i > 0; i--)
        {
            var j = uRandom.Next(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    // The list itself, shuffled in place.
    public static List<T> ShuffleList<T>(URandom uRandom, List<T> list)
    {
        Shuffle(uRandom, list);
        return list;
    }

    // Every cell of the width x height rectangle starting at (x, y), each once, in random order.
    public static IEnumerable<Vector2Int> RandomIterate(int x, int y, int width, int height, URandom uRandom)
    {
        var cells = new List<Vector2Int>(width * height);
        for (var i = x; i < x + width; i++)
        for (var j = y; j < y + height; j++)
            cells.Add(new Vector2Int(i, j));
        return ShuffleList(uRandom, cells);
    }

    // Sets the layer of this object only, not of its children.
    public static void SetLayer(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
    }

    // Sets the layer of this object and of all its descendants.
    public static void SetLayerRecursively(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform) SetLayerRecursively(child.gameObject, layer);
    }

    // Each component drawn between -jitter and +jitter of that component.
    public static Vector3 RandomJitter(Vector3 jitter)
    {
        return new Vector3(Random.Range(-jitter.x, jitter.x), Random.Range(-jitter.y, jitter.y), Random.Range(-jitter.z, jitter.z));
    }

    // The index-th of count directions spread evenly over an arc (degrees) centred on direction,
    // turning around the Y axis. One direction is the direction itself.
    public static Vector3 SpreadedDirectionInArc(this Vector3 direction, float arc, int index, int count)
    {
        if (count <= 1) return direction;
        var angle = -arc * 0.5f + arc * index / (count - 1);
        return Quaternion.Euler(0f, angle, 0f) * direction;
    }

    // All count directions of SpreadedDirectionInArc, in order.
    public static Vector3[] MultipleDirectionInArc(this Vector3 direction, float arc, int count)
    {
        var directions = new Vector3[count];
        for (var i = 0; i < count; i++) directions[i] = direction.SpreadedDirectionInArc(arc, i, count);
        return directions;
    }

    // Seconds until the last particle of the object's main particle system (its own, or the first
    // in its children) dies: the emission duration plus the start lifetime.
    public static float GetMainParticleDuration(this GameObject gameObject, float defaultDuration = 0f)
    {
        var particle = gameObject.GetComponent<ParticleSystem>() ?? gameObject.GetComponentInChildren<ParticleSystem>();
        if (particle == null) return defaultDuration;
        var main = particle.main;
        return main.duration + main.startLifetime.constant;
    }

    // Sets the start colour to original with every alpha multiplied by alpha, so repeated calls
    // scale from the original rather than from the last value.
    public static void InterpolateStartColorAlpha(this ParticleSystem particleSystem, ParticleSystem.MinMaxGradient original, float alpha)
    {
        var color = original;
        color.colorMin = new Color(original.colorMin.r, original.colorMin.g, original.colorMin.b, original.colorMin.a * alpha);
        color.colorMax = new Color(original.colorMax.r, original.colorMax.g, original.colorMax.b, original.colorMax.a * alpha);
        if (original.gradient != null)
        {
            var alphaKeys = original.gradient.alphaKeys;
            for (var i = 0; i < alphaKeys.Length; i++) alphaKeys[i].alpha *= alpha;
            color.gradient = new Gradient();
            color.gradient.SetKeys(original.gradient.colorKeys, alphaKeys);
        }

        var main = particleSystem.main;
        main.startColor = color;
    }

    public static void SetEmissionRateOverTime(this ParticleSystem particleSystem, float rate)
    {
        var emission = particleSystem.emission;
        emission.rateOverTime = rate;
    }

    // Colour over lifetime with every alpha set to alpha (the colours are kept).
    public static void SetAlphaColorOverLifetime(this ParticleSystem particleSystem, float alpha)
    {
        var colorOverLifetime = particleSystem.colorOverLifetime;
        colorOverLifetime.color = WithAlpha(colorOverLifetime.color, alpha, false);
    }

    public static void SetAlphaColorOverLifetime(this ParticleSystem[] particleSystems, float alpha)
    {
        foreach (var particleSystem in particleSystems) particleSystem.SetAlphaColorOverLifetime(alpha);
    }

    // Colour over lifetime set to original with every alpha multiplied by alpha.
    public static void InterpolateColorOverLifetime(this ParticleSystem particleSystem, ParticleSystem.MinMaxGradient original, float alpha)
    {
        var colorOverLifetime = particleSystem.colorOverLifetime;
        colorOverLifetime.color = WithAlpha(original, alpha, true);
    }

    // The trail's colour over its length with every alpha set to 1 - oneMinusAlpha.
    public static void SetTrailColor(ParticleSystem particleSystem, float oneMinusAlpha)
    {
        var trails = particleSystem.trails;
        trails.colorOverTrail = WithAlpha(trails.colorOverTrail, 1f - oneMinusAlpha, false);
    }

    public static void SetAlphaColorOverLifeTimeOnTrails(ParticleSystem particleSystem, float alpha)
    {
        var trails = particleSystem.trails;
        trails.colorOverLifetime = WithAlpha(trails.colorOverLifetime, alpha, false);
    }

    // A copy of color whose alphas are set to alpha, or multiplied by it when multiply is true.
    private static ParticleSystem.MinMaxGradient WithAlpha(ParticleSystem.MinMaxGradient color, float alpha, bool multiply)
    {
        var result = color;
        var min = color.colorMin;
        var max = color.colorMax;
        min.a = multiply ? min.a * alpha : alpha;
        max.a = multiply ? max.a * alpha : alpha;
        result.colorMin = min;
        result.colorMax = max;
        if (color.gradient != null)
        {
            var alphaKeys = color.gradient.alphaKeys;
            for (var i = 0; i < alphaKeys.Length; i++) alphaKeys[i].alpha = multiply ? alphaKeys[i].alpha * alpha : alpha;
            result.gradient = new Gradient();
            result.gradient.SetKeys(color.gradient.colorKeys, alphaKeys);
        }

        return result;
    }
}
