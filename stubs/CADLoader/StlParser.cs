// Stand-in for the CAD loaders' STL parser: reads binary and ASCII STL for real, three vertices and one facet per triangle.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BasicLoader;
using CADLoader.Implementation.Parser;
using Vec = AForge.Math.Vector3;

namespace STLLoader
{
    public static class ParserFactory
    {
        public static IParser Create()
        {
            return new StlParser();
        }
    }

    internal class StlParser : IParser
    {
        public CADType Type => CADType.STL;

        public IModel Parse(StreamLoader loader)
        {
            MemoryStream memory = new MemoryStream();
            loader.stream.CopyTo(memory);
            return Read(memory.ToArray());
        }

        internal static Model Read(byte[] data)
        {
            Model model = new Model();
            bool sized = data.Length >= 84 && 84L + 50L * BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(80)) == data.Length;
            string start = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 512)).TrimStart();
            if (!sized && start.StartsWith("solid", StringComparison.OrdinalIgnoreCase))
            {
                ReadAscii(Encoding.ASCII.GetString(data), model);
            }
            if (model.Facets.Count == 0)
            {
                ReadBinary(data, model);
            }
            return model;
        }

        static void ReadBinary(byte[] data, Model model)
        {
            if (data.Length < 84)
            {
                return;
            }
            long count = Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(80)), (data.Length - 84) / 50);
            for (int i = 0; i < count; i++)
            {
                int o = 84 + i * 50;
                AddFacet(model, ReadVec(data, o), ReadVec(data, o + 12), ReadVec(data, o + 24), ReadVec(data, o + 36));
            }
        }

        static Vec ReadVec(byte[] data, int o)
        {
            return new Vec(BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(o)),
                BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(o + 4)),
                BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(o + 8)));
        }

        static void ReadAscii(string text, Model model)
        {
            string[] t = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Vec normal = default;
            List<Vec> corners = new List<Vec>();
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i].Equals("normal", StringComparison.OrdinalIgnoreCase))
                {
                    normal = ParseVec(t, i + 1);
                    i += 3;
                }
                else if (t[i].Equals("vertex", StringComparison.OrdinalIgnoreCase))
                {
                    corners.Add(ParseVec(t, i + 1));
                    i += 3;
                }
                else if (t[i].Equals("endfacet", StringComparison.OrdinalIgnoreCase))
                {
                    for (int k = 2; k < corners.Count; k++)
                    {
                        AddFacet(model, normal, corners[0], corners[k - 1], corners[k]);
                    }
                    corners.Clear();
                    normal = default;
                }
            }
        }

        static Vec ParseVec(string[] t, int i)
        {
            if (i + 2 >= t.Length)
            {
                throw new InvalidDataException("STL file ends inside a vector");
            }
            return new Vec(ParseFloat(t[i]), ParseFloat(t[i + 1]), ParseFloat(t[i + 2]));
        }

        static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static void AddFacet(Model model, Vec normal, Vec a, Vec b, Vec c)
        {
            int index = model.Vertices.Count;
            model.Vertices.Add(a);
            model.Vertices.Add(b);
            model.Vertices.Add(c);
            model.Triangles.Add(index);
            model.Triangles.Add(index + 1);
            model.Triangles.Add(index + 2);
            model.Facets.Add(new Facet { Normal = normal });
        }
    }
}
