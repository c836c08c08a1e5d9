/*
 * Compiles C# filter sources into DLLs and wraps user filter objects so they can be called through
 * IFilter. LoadFilterDirectory calls LoadFilters for each .cs file. LoadFilters reuses a DLL
 * beside the source when it is newer, and otherwise compiles a new one there. Compile errors come
 * back as CompileFailedException and are printed to the message window. The wrappers find the user
 * object's Filter method by reflection and find it again after deserialization.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using ApplicationSettings;
using CanComm;
using CanUserFilter;
using CommBase.Filter;
using ControlsBase;

namespace CanComm.Filter {
	public class FilterLoader {
		#region Exceptions
		/// <summary>
		/// Carries the compiler results so each error can be reported with the file it came from.
		/// </summary>
		public class CompileFailedException : Exception {
			public CompilerResults CR;
			public string FileName = string.Empty;
			public CompileFailedException(string fileName, CompilerResults cr) : base("Compiler error(s) in " + fileName) {
				FileName = fileName;
				CR = cr;
			}
		}
		#endregion Exceptions

		#region Construction
		private FilterLoader() {
		}
		#endregion Construction

		#region Users interface
		public static ArrayList LoadFilterDirectory(string directory, IMessageWindow messageWindow) {
			ArrayList res = new ArrayList();
			try {
				DirectoryInfo di = new DirectoryInfo(directory);
				foreach (FileInfo fi in di.GetFiles("*.cs")) {
					try {
						res.Add(LoadFilters(fi.FullName));
					}
					catch (CompileFailedException ex) {
						// Each compiler error is printed with its line and -1 for the column. The
						// failing file is skipped, and the remaining files are still compiled.
						foreach (CompilerError er in ex.CR.Errors)
							messageWindow.Print(ex.FileName, er.Line, -1, er.ErrorText);
					}
				}
			}
			catch (Exception ex) {
				// Any other exception, from reading the directory or from a single file, ends the
				// whole scan; assemblies loaded before it are still returned.
				messageWindow.Print(string.Empty, -1, -1, ex.Message);
			}
			return res;
		}
		#endregion Users interface

		#region Serializable wrappper classes
		[Serializable]
		public class CFilterAnyCan : IDeserializationCallback {

			/// <summary>
			/// The MethodInfo is excluded from serialization and rebuilt in OnDeserialization.
			/// </summary>
			[NonSerialized]
			protected MethodInfo FilterMethod;

			public CanUserFilter.IUserFilter FilterObject { get; protected set; } = null;

			public object ParameterObject => (object)this.FilterObject;

			public CFilterAnyCan(IUserFilter filterObject) {
				this.FilterObject = filterObject;
				this.SetFilterMethod();
			}

			/// <summary>
			/// Uses a public Name property of the user object when it has one, otherwise the type's
			/// short name.
			/// </summary>
			protected string Name {
				get {
					PropertyInfo pi = FilterObject.GetType().GetProperty("Name");
					return pi != null ? (string)pi.GetValue(FilterObject, null) : FilterObject.GetType().Name;
				}
			}

			public void OnDeserialization(object sender) {
				this.SetFilterMethod();
			}

			private void SetFilterMethod() {
				this.FilterMethod = FilterObject.GetType().GetMethod("Filter");
			}
		}

		[Serializable]
		public class CFilterCan : CFilterAnyCan, IFilter {
			public CFilterCan(IFilterCan filterObj) : base(filterObj) {
			}

			public string Name => base.Name;
			public virtual bool Filter(CommBase.ICommPackage package, Hashtable userData) {
				// The package must be an ICanPackage; its COBID, its data and the caller's user
				// data are passed in the parameter order of IFilterCan.Filter.
				return (bool)FilterMethod.Invoke(this.FilterObject, new object[] { ((ICanPackage)package).COBID, package.Data, userData });
			}
		}


		[Serializable]
		public class CFilterBusStatus : CFilterAnyCan, IFilter {
			public CFilterBusStatus(IFilterBusStatus filterObj) : base(filterObj) {
			}

			public string Name => base.Name;

			public virtual bool Filter(CommBase.ICommPackage package, Hashtable userData) {
				return (bool)this.FilterMethod.Invoke(this.FilterObject, new object[] { ((ICanPackage)package).COBID, package.Data, userData });
			}
		}
		#endregion Serializable wrappper classes

		#region Dynamic library support
		public static Assembly LoadFilters(string fileName) {
			Assembly assembly = null;

			string dllPath = Path.ChangeExtension(fileName, ".dll");

			// Example: for Foo.cs, Foo.dll is loaded only if both files exist and the DLL was
			// written later; a failed load falls through to compiling.
			if (File.Exists(dllPath) && File.Exists(fileName) && File.GetLastWriteTime(dllPath) > File.GetLastWriteTime(fileName)) {
				//File exists and is newer
				try {//Try to load it
					assembly = Assembly.LoadFrom(dllPath);
				}
				catch {
				}
			}

			if (assembly == null) {
				string dir = App.Dir;

				CompilerParameters cp = new CompilerParameters();
				// File names in their exact case: the compiler looks them up on a case-sensitive file
				// system. System.Core holds the Linq types.
				cp.ReferencedAssemblies.Add("System.dll");
				cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
				cp.ReferencedAssemblies.Add("System.Drawing.dll");
				cp.ReferencedAssemblies.Add("System.Data.dll");
				cp.ReferencedAssemblies.Add("System.Xml.dll");
				cp.ReferencedAssemblies.Add("System.Core.dll");
				cp.ReferencedAssemblies.Add(Path.Combine(dir, "CanComm.dll"));
				cp.ReferencedAssemblies.Add(Path.Combine(dir, "CommBase.dll"));
				cp.ReferencedAssemblies.Add(Path.Combine(dir, "CanOpenProtocol.dll"));
				cp.ReferencedAssemblies.Add(Path.Combine(dir, "DeviceNetProtocol.dll"));

				cp.GenerateExecutable = false;
				cp.GenerateInMemory = false;
				// Writing the DLL to disk beside the source lets a later call load it instead of
				// compiling again.
				cp.OutputAssembly = dllPath;
				cp.IncludeDebugInformation = true;
				CompilerResults cr = CodeDomProvider.CreateProvider("C#").CompileAssemblyFromFile(cp, fileName);
				if (cr.Errors.HasErrors)
					throw new CompileFailedException(fileName, cr);

				assembly = cr.CompiledAssembly;
			}

			return assembly;
		}
		#endregion Dynamic library support
	}
}
