using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Taf.Reflector;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	///    Name, assembly and class of a process adaption.
	/// </summary>
	public struct TpsProcessAdaptElement
	{
		public string	Name;
		public string   LoadAssembly;
		public string	Class;
	}

	/// <summary>
	///    Help class for all process adaptions.
	///    It will extract the name, path and type information from
	///    the TpsProcessAdaptions.XML file and cache the information in a Hashtable.
	/// </summary>
	public class ProcessAdaptionsHelper
	{
		private XmlDocument						_xmlDoc;
		private XmlNodeList						_xmlNodeList;
		private TpsProcessAdaptElement			_tpaElement;
		private	Hashtable						_hashtable;

		/// <summary>
		///    ProcessAdaptionHelper constructor.
		/// </summary>
		public ProcessAdaptionsHelper()
		{
			// A missing or unreadable file is traced, leaving an empty table, so every lookup
			// reports the type as unknown.
			XmlTextReader xmlReader = null;
			try
			{
				// Allocate the hashtable
				_hashtable = new Hashtable();

				// Extract the names of known ProcessAdaptions from xml file
				_xmlDoc = new XmlDocument();
				// External entities and DTDs are not resolved, on the document and on the reader
				// alike.
				_xmlDoc.XmlResolver = null;
				// The file name is appended straight to the directory, so GetXmlFileDirectory must
				// return a path ending in a separator.
				xmlReader = new XmlTextReader(GetXmlFileDirectory() + "TpsProcessAdaptions.xml");
				xmlReader.XmlResolver = null;
				_xmlDoc.Load(xmlReader);
				// AssembleXml reads _xmlDoc, so it must run after Load and before _xmlDoc is
				// cleared.
				AssembleXml();
				// After the constructor the document is not kept; only the hashtable is used.
				_xmlDoc = null;
			}
			catch(Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "ProcessAdaptionsHelper", ex);
			}
			finally
			{
				if (xmlReader != null)
					xmlReader.Close();
			}
		}

		/// <summary>
		///    Extract the name information from the Hashtable object.
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns>Name of TpsProcessAdaption</returns>
		public string GetName(string dataType)
		{
			try
			{
				if(_hashtable.ContainsKey(dataType))
				{
					return ((TpsProcessAdaptElement) _hashtable[dataType]).Name;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetName", ex);
			}

			// An unknown data type yields an empty string rather than an error.
			return string.Empty;
		}

		/// <summary>
		///     Extract the assembly information from the Hashtable object.
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns>Assembly of TpsProcessAdaption</returns>
		public string GetAssembly(string dataType)
		{
			try
			{
				if(_hashtable.ContainsKey(dataType))
				{
					return ((TpsProcessAdaptElement) _hashtable[dataType]).LoadAssembly;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetAssembly", ex);
			}

			return string.Empty;
		}

		/// <summary>
		///    Extract the class information from the Hashtable object.
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns>Class of TpsProcessAdaption</returns>
		public string GetClass(string dataType)
		{
			try
			{
				if(_hashtable.ContainsKey(dataType))
				{
					return ((TpsProcessAdaptElement) _hashtable[dataType]).Class;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetClass", ex);
			}

			return string.Empty;
		}

		/// <summary>
		///    Extract the information about an specific process from the Hashtable object
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns>Element of TpsProcessAdaption</returns>
		public TpsProcessAdaptElement GetTpaElement(string dataType)
		{
			try
			{
				if(_hashtable.ContainsKey(dataType))
				{
					return ((TpsProcessAdaptElement) _hashtable[dataType]);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetTpaElement", ex);
			}

			// An unknown data type yields an element with all fields null.
			return new TpsProcessAdaptElement();
		}
		
		/// <summary>
		///    Check if the Hashtable object contains datatype
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns>True if the datatype is known</returns>
		public bool ContainsType(string dataType)
		{
			try
			{
				return _hashtable.ContainsKey(dataType);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ContainsType", ex);
			}
			return false;
		}

		/// <summary>
		///    Creates the process adaption registered for the datatype.
		/// </summary>
		/// <param name="dataType">The datatype</param>
		/// <returns>Pointer to ProcessAdaption class. Null if not successful.</returns>
		public TpsProcessAdaptions GetProcessAdaptionHandle(string dataType)
		{
			try
			{
				// For an unknown type the element's fields are null, so loading fails, the error
				// is only traced, and null is returned.
				TpsProcessAdaptElement tpaElem =
					GetTpaElement(dataType);
				Assembly assembly = TafAssembly.Load(tpaElem.LoadAssembly);
				Type type = assembly.GetType(tpaElem.Class);
				// The registered class must derive from TpsProcessAdaptions and have a public
				// parameterless constructor; otherwise null is returned.
				return (TpsProcessAdaptions)
					Activator.CreateInstance(type);
			}
			catch(Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "GetProcessAdaptionHandle", ex);
			}
			return null;
		}

		/// <summary>
		///    Get the XML file path
		/// </summary>
		/// <returns>The path to the XML file.</returns>
		private string GetXmlFileDirectory()
		{ 
			try
			{
				StringBuilder codeBase = new StringBuilder(
					Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location));
				// The trailing separator makes the result usable as a prefix for a file name.
				codeBase.Append(Path.DirectorySeparatorChar);
				string assemblyPath = codeBase.ToString();
				assemblyPath = Path.GetFullPath(assemblyPath);
				return assemblyPath;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetXmlFileDirectory", ex);
			}
			return String.Empty;
		}

		/// <summary>
		///    Move the information (name, assembly, type) into the Hashtable object.
		/// </summary>
		private void AssembleXml()
		{
			try
			{
				_xmlNodeList = _xmlDoc.GetElementsByTagName(
					"TpsProcessAdaptions");
				// Only the first TpsProcessAdaptions element is read; each child element is one
				// data type entry, keyed by its element name.
				_xmlNodeList = _xmlNodeList[0].ChildNodes;

				for(int i = 0; i <= _xmlNodeList.Count - 1;i++)
				{
					// Comments and other nodes between the entries are not data type entries.
					if (_xmlNodeList[i].NodeType != XmlNodeType.Element)
						continue;

					// _tpaElement is a struct, so each Add stores a copy and reusing the field
					// across iterations does not alter earlier entries.
					_tpaElement.Name = _xmlNodeList[i].Name;

					// An entry lacking the LoadAssembly or Class attribute throws here and stops
					// the loop; the entries already added stay.
					_tpaElement.LoadAssembly = _xmlNodeList[i].Attributes.GetNamedItem(
							"LoadAssembly").Value;

					_tpaElement.Class = _xmlNodeList[i].Attributes.GetNamedItem(
							"Class").Value;

					// A repeated element name throws on Add, so later entries are not loaded.
					_hashtable.Add(_tpaElement.Name, _tpaElement);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException( this, "AssembleXml", ex);
			}
		}
	}
}
