// Stand-in for SharpVoronoiLib's VoronoiPlane (SharpVoronoiLib): random sites in a rectangle; no cells or edges are built, so a site's
// centroid is the site itself and relaxing leaves it in place (the game only places mounted visuals at these points).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SharpVoronoiLib
{
    public enum PointGenerationMethod { Uniform, Gaussian }
    public enum BorderEdgeGeneration { DoNotMakeBorderEdges, MakeBorderEdges }

    public class VoronoiPoint
    {
        public VoronoiPoint(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class VoronoiSite
    {
        public VoronoiSite(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public VoronoiPoint Centroid => new VoronoiPoint(X, Y);
    }

    public class VoronoiPlane
    {
        // One seeded generator, reset with the host, so runs place their points alike.
        static System.Random random = new System.Random(0);
        static VoronoiPlane() { Host.ResetHooks.Add(() => random = new System.Random(0)); }

        readonly double minX, minY, maxX, maxY;

        public VoronoiPlane(double minX, double minY, double maxX, double maxY)
        {
            this.minX = minX; this.minY = minY; this.maxX = maxX; this.maxY = maxY;
        }

        public List<VoronoiSite> Sites { get; private set; }

        // Gaussian: around the centre with a sixth of the size as deviation, kept inside the rectangle.
        public List<VoronoiSite> GenerateRandomSites(int amount, PointGenerationMethod type = PointGenerationMethod.Uniform)
        {
            Sites = new List<VoronoiSite>(amount);
            for (int i = 0; i < amount; i++)
                Sites.Add(new VoronoiSite(Coordinate(minX, maxX, type), Coordinate(minY, maxY, type)));
            return Sites;
        }

        static double Coordinate(double min, double max, PointGenerationMethod type)
        {
            if (type == PointGenerationMethod.Uniform) return min + random.NextDouble() * (max - min);
            double normal = Math.Sqrt(-2.0 * Math.Log(1.0 - random.NextDouble())) * Math.Cos(2.0 * Math.PI * random.NextDouble());
            return Math.Clamp((min + max) / 2 + normal * (max - min) / 6, min, max);
        }

        public void Tessellate(BorderEdgeGeneration borderGeneration = BorderEdgeGeneration.MakeBorderEdges) { }

        public void Relax(int iterations = 1, float strength = 1.0f, bool reTessellate = true) { }
    }
}
