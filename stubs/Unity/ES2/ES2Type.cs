// Stand-in for Easy Save 2 (ES2): ES2Type, the base of the classes that write and read one type, found by reflection over the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

public abstract class ES2Type
{
	public Type type;
	public byte key;

	static Dictionary<Type, ES2Type> es2Types = new Dictionary<Type, ES2Type>();
	static HashSet<Assembly> searchedAssemblies = new HashSet<Assembly>();

	public ES2Type(Type type)
	{
		this.type = type;
	}

	public abstract void Write(object data, ES2Writer writer);

	public abstract object Read(ES2Reader reader);

	public virtual void Read(ES2Reader reader, object c)
	{
		throw new NotSupportedException(GetType().Name + " cannot read into an existing object");
	}

	// The ES2Type subclass whose constructor passes the given type, or null
	internal static ES2Type GetES2Type(Type t)
	{
		lock (es2Types) {
			ES2Type es2Type;
			if (es2Types.TryGetValue(t, out es2Type))
				return es2Type;
			string es2AssemblyName = typeof(ES2Type).Assembly.GetName().Name;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (!searchedAssemblies.Add(assembly))
					continue;
				if (assembly != typeof(ES2Type).Assembly && Array.Find(assembly.GetReferencedAssemblies(), a => a.Name == es2AssemblyName) == null)
					continue;
				Type[] types;
				try {
					types = assembly.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (Type candidate in types) {
					if (candidate != null && candidate.IsSubclassOf(typeof(ES2Type)) && !candidate.IsAbstract && candidate.GetConstructor(Type.EmptyTypes) != null) {
						ES2Type instance = (ES2Type)Activator.CreateInstance(candidate);
						es2Types[instance.type] = instance;
					}
				}
			}
			es2Types.TryGetValue(t, out es2Type);
			return es2Type;
		}
	}
}
