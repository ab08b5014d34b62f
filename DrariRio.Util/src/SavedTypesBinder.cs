using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DrariRio.Util
{
	/// <summary>
	/// Lets a formatter make only the types that the program's files hold: those of the given
	/// assemblies, and the primitives, strings and collections of the framework. Any other type
	/// named in a file is refused, and its assembly is never loaded.
	/// </summary>
	public class SavedTypesBinder : SerializationBinder
	{
		Assembly[] assemblies;

		public SavedTypesBinder(params Assembly[] assemblies)
		{
			this.assemblies = assemblies;
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			return Type.GetType(typeName + ", " + assemblyName, FindAssembly, FindType, true);
		}

		Assembly FindAssembly(AssemblyName name)
		{
			foreach (Assembly assembly in assemblies)
				if (assembly.GetName().Name == name.Name)
					return assembly;
			if (name.Name == "mscorlib")
				return typeof(object).Assembly;
			if (name.Name == "System")
				return typeof(Uri).Assembly;
			throw new SerializationException("Not an assembly of the program's files: " + name);
		}

		Type FindType(Assembly assembly, string name, bool ignoreCase)
		{
			Type type = assembly == null ? null : assembly.GetType(name, true, ignoreCase);
			if (type == null || (Array.IndexOf(assemblies, assembly) < 0 && !type.IsPrimitive && type != typeof(string)
				&& (type.Namespace == null || !type.Namespace.StartsWith("System.Collections"))))
				throw new SerializationException("Not a type of the program's files: " + name);
			return type;
		}
	}
}
