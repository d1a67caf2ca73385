// Stand-in for the CAD loaders (CADLoader, BasicLoader, STPLoader, STLLoader, ThreeDXMLLoader): STL is parsed for real, STEP and 3DXML yield an empty model.
using System;
using System.Collections.Generic;
using System.IO;
using BasicLoader;
using CADLoader.Implementation.Parser;

namespace BasicLoader
{
    public enum CADType { Unknown, STEP, STL, ThreeDXML }

    public static class CADTypeUtils
    {
        public static CADType FromFileExtension(string filename)
        {
            switch (Path.GetExtension(filename.Replace('\\', '/')).ToLowerInvariant())
            {
                case ".stp":
                case ".step":
                    return CADType.STEP;
                case ".stl":
                    return CADType.STL;
                case ".3dxml":
                    return CADType.ThreeDXML;
                default:
                    return CADType.Unknown;
            }
        }
    }

    public class StreamLoader
    {
        internal readonly Stream stream;

        internal StreamLoader(Stream stream)
        {
            this.stream = stream;
        }

        public void Close()
        {
            stream.Close();
        }
    }

    public static class LoaderFactory
    {
        public static StreamLoader CreateStreamLoader(Stream stream)
        {
            return new StreamLoader(stream);
        }
    }

    public class Facet
    {
        public AForge.Math.Vector3 Normal;
    }

    public interface IModel
    {
        List<AForge.Math.Vector3> Vertices { get; }
        List<int> Triangles { get; }
        List<Interface.IPart> Parts { get; }
        List<Facet> Facets { get; }
    }

    internal class Model : IModel
    {
        public List<AForge.Math.Vector3> Vertices { get; } = new List<AForge.Math.Vector3>();
        public List<int> Triangles { get; } = new List<int>();
        public List<Interface.IPart> Parts { get; } = new List<Interface.IPart>();
        public List<Facet> Facets { get; } = new List<Facet>();
    }
}

namespace BasicLoader.Interface
{
    public interface IPart
    {
        List<AForge.Math.Vector3> Vertices { get; }
        List<int> Triangles { get; }
        AForge.Math.Vector3 Position { get; }
        AForge.Math.Matrix3x3 Rotation { get; }
    }
}

namespace CADLoader.Implementation.Parser
{
    public interface IParser
    {
        CADType Type { get; }
        IModel Parse(StreamLoader loader);
    }

    internal class EmptyParser : IParser
    {
        public EmptyParser(CADType type)
        {
            Type = type;
        }

        public CADType Type { get; }

        public IModel Parse(StreamLoader loader)
        {
            return new Model();
        }
    }
}

namespace CADLoader
{
    public class CADLoader
    {
        readonly List<IParser> parsers;

        public CADLoader(List<IParser> parsers)
        {
            this.parsers = parsers;
        }

        public IModel Load(CADType type, StreamLoader loader)
        {
            IParser parser = parsers.Find(p => p.Type == type);
            if (parser == null)
            {
                throw new NotSupportedException("No parser for CAD type " + type);
            }
            return parser.Parse(loader);
        }
    }
}

namespace STPLoader
{
    public static class ParserFactory
    {
        public static IParser Create()
        {
            return new EmptyParser(CADType.STEP);
        }
    }
}

namespace ThreeDXMLLoader
{
    public static class ParserFactory
    {
        public static IParser Create()
        {
            return new EmptyParser(CADType.ThreeDXML);
        }
    }
}

namespace ThreeDXMLLoader.MonoBehaviours
{
    // 003 only names this namespace in a using; this empty type makes it exist.
    public class ThreeDXMLBehaviour : UnityEngine.MonoBehaviour { }
}
