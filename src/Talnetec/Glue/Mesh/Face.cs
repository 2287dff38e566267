/*
 * Holds a polygon's ordered vertex indices together with a material and a normal, and renders them
 * as one string.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;
namespace Talnetec.Glue.Mesh
{
    [Serializable]
    public class Face
    {
        public List<Vec3Index> data;

        // stores the material of the face.
        public Material Material;
        public Vec3 Normal;
        public Face()
        {
            data = new List<Vec3Index>();
            Material = new Material();
        }
        public Vec3Index this[int x]
        {
            get
            {

                return data[x];

            }
            set
            {
                // Setting through the indexer inserts rather than replaces: for three entries,
                // f[1] = v leaves four, with the old entries from index 1 onward shifted up by
                // one.
                data.Insert(x, value);
            }
        }
        public void Add(Vec3Index v)
        {
            data.Add(v);
        }
        public override string ToString()
        {
            string a = "(";
            foreach (Vec3Index v in data)
            {
                // Entries are joined with no separator between them.
                a += v;
            }
            a = a + ", material: " + Material + ")";
            return a;
        }
    }
}
