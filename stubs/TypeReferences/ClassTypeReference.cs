// Stand-in for TypeReferences: a serializable reference to a class, stored as its assembly-qualified name.
using System;
using System.Linq;
using UnityEngine;

namespace TypeReferences
{
    [Serializable]
    public class ClassTypeReference
    {
        [SerializeField] private string _classRef = "";
        [NonSerialized] private Type type;

        public Type Type
        {
            get
            {
                if (type == null && !string.IsNullOrEmpty(_classRef))
                    type = FindType(_classRef);
                return type;
            }
            set
            {
                type = value;
                _classRef = value == null ? "" : value.AssemblyQualifiedName;
            }
        }

        public override string ToString() { return Type == null ? "(None)" : Type.FullName; }

        // Resolves an assembly-qualified name against the loaded assemblies, ignoring versions.
        internal static Type FindType(string name)
        {
            return Type.GetType(name,
                an => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == an.Name),
                (a, n, ignoreCase) => a != null ? a.GetType(n, false, ignoreCase) : Type.GetType(n, false, ignoreCase),
                false);
        }
    }
}
