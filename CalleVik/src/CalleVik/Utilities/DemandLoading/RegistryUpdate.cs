using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

using EmbeddedResources;

using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace CalleVik.Utilities.DemandLoading
{
	public class RegistryUpdate
	{
		public RegistryUpdate()
		{
		}

		/// <summary>
		/// Collects every public method marked as a command across all types in this assembly, then
		/// records them under the current user's profile.
		/// </summary>
		public static void RegisterForDemandLoading()
		{
			// Get the information about commands in this assembly

			Assembly asm = Assembly.GetExecutingAssembly();
			string name = asm.GetName().Name;
			string loc = asm.Location;

			List<string> commandNames = new List<string>();
			List<string> localizedNames = new List<string>();
			List<string> groupNames = new List<string>();

			foreach (Module m in asm.GetModules(true))
			{
				foreach (Type t in m.GetTypes())
				{
					// Each type gets its own manager named after the type. A type without such a
					// resource throws on lookup, and the catch below absorbs that, so the global
					// name is kept.
					ResourceManager rm = new ResourceManager(t.FullName, asm);
					// ResourceManager is case sensitive by default, so we'll
					// force it to ignore cases
					rm.IgnoreCase = true;

					foreach (MethodInfo mi in t.GetMethods())
					{
						foreach (object o in mi.GetCustomAttributes(typeof(CommandMethodAttribute), true))
						{
							CommandMethodAttribute attb = o as CommandMethodAttribute;
							if (attb != null)
							{
								string cmdName = attb.GlobalName;
								string locName = cmdName;
								string locId = attb.LocalizedNameId;
								if (locId != null)
								{
									try
									{
										locName = rm.GetString(locId);
									}
									catch
									{
									}
								}
								// Both lists grow together so that index i pairs a command with
								// its localized name. The write below skips all commands if the
								// counts ever differ.
								commandNames.Add(cmdName);
								localizedNames.Add(locName);
								if (attb.GroupName != null)
								{
									// A group shared by several commands is recorded only once.
									if (!groupNames.Contains(attb.GroupName))
										groupNames.Add(attb.GroupName);
								}
							}
						}
					}
				}
			}

			int loadReason;

			// The load reasons depend on whether the assembly defines
			// any command line commands

			if (commandNames.Count > 0)
				loadReason = 12;
			else
				loadReason = 2;
			
            // Now we have the assembly location and the list of commands,
			// we can update the registry
			AddLoadReasons(
				name,           
				loc, 
				commandNames, 
				localizedNames, 
				groupNames, 
				loadReason, 
				true);
		}

		/// <summary>
		/// Removes only the current user's entry, which is where registration writes.
		/// </summary>
		public static void UnregisterForDemandLoading()
		{
			RemovePreviousConfig(true);
		}

		private static void AddLoadReasons(
			string assemblyKeyName, 
			string assemblyPath, 
			List<string> commandNames,
			List<string> localizedNames,  
			List<string> groupNames, 
			int loadReasons, 
			bool currentUserOnly)
		{
			// First open the subkeys & create the ones relevant to this product

			RegistryKey baseKey = (currentUserOnly? Registry.CurrentUser : Registry.LocalMachine);

			using (RegistryKey baseMkey = baseKey.OpenSubKey(HostApplicationServices.Current.UserRegistryProductRootKey, true))
			{
				using (RegistryKey mkey = baseMkey.CreateSubKey(StringTable.Lookup(1)))
				{
					// An existing entry for this assembly is left as it is. A changed path or
					// command list therefore takes effect only after unregistering first.
					foreach (string s in mkey.GetSubKeyNames())
					{
						// No point in adding more than once

						if ( s.Equals(assemblyKeyName) )
						{
							mkey.Close();
							return;
						}
					}

					using (RegistryKey nkey = mkey.CreateSubKey(assemblyKeyName))
					{
						// Now we instantiate the top level keys with our config

						nkey.SetValue(StringTable.Lookup(26), assemblyKeyName, RegistryValueKind.String);
						nkey.SetValue(StringTable.Lookup(49), loadReasons, RegistryValueKind.DWord);
						nkey.SetValue(StringTable.Lookup(68), assemblyPath, RegistryValueKind.String);
						nkey.SetValue(StringTable.Lookup(81), 1, RegistryValueKind.DWord);

						// Add each command with its localized name

						if (commandNames.Count == localizedNames.Count)
						{
							if (commandNames.Count > 0)
							{
								RegistryKey cmdNameOverridesKey = nkey.CreateSubKey(StringTable.Lookup(96));

								using (cmdNameOverridesKey)
								{
									for (int i = 0; i <= commandNames.Count - 1; i++)
									{
										cmdNameOverridesKey.SetValue(commandNames[i], localizedNames[i], RegistryValueKind.String);
									}
								}
							}
						}

						// Now add each group name
						if (groupNames.Count > 0)
						{
							RegistryKey groupNameOverridesKey = nkey.CreateSubKey(StringTable.Lookup(113));

							using (groupNameOverridesKey)
							{
								foreach (string g in groupNames)
								{
									// The group name is used as both the value name and the value
									// data.
									groupNameOverridesKey.SetValue(g, g, RegistryValueKind.String);
								}

							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Any failure is ignored, including an entry that does not exist.
		/// </summary>
		private static void RemovePreviousConfig(bool currentUserOnly)
		{
			try
			{
				RegistryKey baseKey = (currentUserOnly? Registry.CurrentUser : Registry.LocalMachine);

				// Only the inner key is opened for writing, which is all the deletion needs. Both keys
				// are closed, whether or not the deletion throws.
				using (RegistryKey baseMkey = baseKey.OpenSubKey(HostApplicationServices.Current.UserRegistryProductRootKey))
				{
					RegistryKey mkey = baseMkey.OpenSubKey(StringTable.Lookup(1), true);
					try
					{
						// Delete our assembly config

						mkey.DeleteSubKeyTree(Assembly.GetExecutingAssembly().GetName().Name);
					}
					finally
					{
						mkey.Close();
					}
				}
			}
			catch
			{
				// Fail silently, as when there is no entry to delete
			}
		}
	}
}
