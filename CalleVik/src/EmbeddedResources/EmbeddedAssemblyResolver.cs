using System;
using System.Reflection;
using System.IO;

namespace EmbeddedResources
{
	internal class EmbeddedAssemblyResolver
	{
		private static readonly Assembly loadedAssembly;

		/// <summary>
		/// Runs once, on first use of the class. The handlers are hooked before the load below so
		/// that ResolveAssembly can answer it from the embedded bytes.
		/// </summary>
		static EmbeddedAssemblyResolver()
		{
            // Register events to handle the Embeded DLLs as resources

            AppDomain currentDomain = AppDomain.CurrentDomain;
            
            currentDomain.ResourceResolve += new ResolveEventHandler(ResolveResource);
            
            currentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);

            // Access the entry assembly

            Assembly assembly = Assembly.GetExecutingAssembly();

            // Load the Dlls embeded in this assembly

            loadedAssembly = Assembly.Load(GetAssemblyName(assembly));
		}

		public EmbeddedAssemblyResolver()
		{
		}

		/// <summary>
		/// Has no body; calling it only makes sure the static constructor has run.
		/// </summary>
		internal static void Initialize()
		{
		}

		/// <summary>
		/// Returns the loaded assembly only when it holds a resource whose name matches exactly;
		/// otherwise returns null.
		/// </summary>
		private static Assembly ResolveResource(object sender, ResolveEventArgs args)
		{
			if (loadedAssembly != null)
			{
				foreach (string name in loadedAssembly.GetManifestResourceNames())
				{
					if (name == args.Name)
						return loadedAssembly;
				}

				return null;
			}

			return loadedAssembly;
		}

		// Loads the DLLs as resources rather than a particular version, using Assembly.Load()
		private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			Assembly currentAssembly = Assembly.GetExecutingAssembly();

			string name = GetAssemblyName(currentAssembly);

			// This is a prefix match, so any requested name that begins with the built name gets
			// the same embedded payload.
			if (args.Name.StartsWith(name))
			{
				// Extract the Dll resource as a stream

				using (Stream syncStream =
					currentAssembly.GetManifestResourceStream(name))
				{
					// Read the payload and load the bytes into an assembly

					byte[] bytes = ResourceReader.ReadPayload(97L, syncStream);

					return Assembly.Load(bytes);
				}
			}

			return null;

		}

		// Given an assembly builds a name relevant to it
		private static string GetAssemblyName(Assembly a)
		{
			// Access the assembly name

			string name = a.FullName;

			// Strip out the version information

			int pos = name.IndexOf(',');

			if (pos >= 0)
			{
				name = name.Substring(0, pos);
			}

			// Add the resource suffix

			return name + '&';

		}
	}
}
