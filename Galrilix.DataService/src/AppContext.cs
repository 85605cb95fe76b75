/*
 * Keeps the application's settings on disk. It finds and creates the per-user data folders, then
 * loads and saves the service names and addresses of the shared SyncContext.Current to
 * DataSources.config under AppDataPath. LoadConfig reads that file into Source, IndexSource, Sinks
 * and CommitedSinks, and gives each sink one progress entry per entity set through
 * InitProgressInfo. SaveConfig rebuilds the same XML shape from the context and writes it through
 * FormatXml and WriteNode, so the element and attribute names in both methods must stay in step.
 */
#region using directives
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows;

using Galrilix.DataService.ViewModels;
using GarreLix;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
#endregion

namespace Galrilix.DataService {
	public class AppContext {

		#region AppDataPath

		/// <summary>
		/// Cached on first read. A value assigned through the setter is returned as it is, and no
		/// folder is created for it.
		/// </summary>
		static string appdatapath = null;
		public static string AppDataPath {
			get {
				if (appdatapath == null) {
					// Example: an APPDATA of C:\Data\Roaming\ becomes
					// C:\Data\Roaming\Galrilix\MembershipPlusDataSync after the trailing backslash
					// is trimmed and the suffix appended.
					appdatapath = Environment.GetEnvironmentVariable("APPDATA").TrimEnd('\\');
					appdatapath += @"\Galrilix\MembershipPlusDataSync";
					
					if (!Directory.Exists(appdatapath))
						SetDirectory(appdatapath);
				}

				return appdatapath;
			}
			set {
				appdatapath = value;
			}
		}

		static string locappdatapath = null;
		public static string LocalAppDataPath {
			get {
				if (locappdatapath == null) {
					string envlocalappdata = "LOCALAPPDATA";
					// Falls back to AppDataPath without caching, so the variable is checked again
					// on every read until it is set.
					if(string.IsNullOrEmpty(Environment.GetEnvironmentVariable(envlocalappdata)))
						return AppDataPath;

					locappdatapath = Environment.GetEnvironmentVariable(envlocalappdata).TrimEnd('\\');
					locappdatapath += @"\Galrilix\MembershipPlusDataSync";
					
					if (!Directory.Exists(locappdatapath))
						SetDirectory(locappdatapath);
				}

				return locappdatapath;
			}
			set {
				locappdatapath = value;
			}
		}

		/// <summary>
		/// Walks the backslash-separated path from its root and creates each level that is missing.
		/// Once one level is missing, every deeper level is created without checking. For C:\A\B it
		/// checks C:\A, then C:\A\B.
		/// </summary>
		internal static void SetDirectory(string dir) {
			var dirs = dir.Split('\\');
			string tmpdir = dirs[0];
			bool missing = false;

			for (int i = 1; i < dirs.Length; i++) {
				tmpdir += @"\" + dirs[i];
				
				if (missing || Directory.Exists(tmpdir) == false) {
					missing =  true;
					Directory.CreateDirectory(tmpdir);
				}
			}
		}
		#endregion

		public static void LoadConfig() {
			// Raised for the whole load and lowered only after every sink has been added.
			ViewModelBase.Initializing = true;
			string filepath = AppDataPath + @"\DataSources.config";
			
			// If the file is missing, the context is left unchanged.
			if (File.Exists(filepath)) {
				var doc = new XmlDocument();
				doc.Load(filepath);

				// read source param
				var node = doc.DocumentElement.SelectSingleNode("source");
				if (node != null) {
					// Every attribute read in this method must be present on its element.
					SyncContext.Current.Source.ServiceName = node.Attributes["name"].Value;
					SyncContext.Current.Source.ServiceAddress = node.Attributes["address"].Value;
				}

				// read index-source param
				if (MembershipPlusLuceneIndexer.HasIndicesToBuilt) {
					node = doc.DocumentElement.SelectSingleNode("index-source");
					if (node != null) {
						SyncContext.Current.IndexSource.ServiceName = node.Attributes["name"].Value;
						SyncContext.Current.IndexSource.ServiceAddress = node.Attributes["address"].Value;
						SyncContext.Current.IndexSource.IndexOutpuDir = node.Attributes["out-dir"].Value;
					}

					// Progress entries come from the indexer's set list. They are added whether or
					// not an index-source element exists.
					foreach (string set in MembershipPlusLuceneIndexer.IndexedSets)
						SyncContext.Current.IndexSource.SetProgresses.Add(new EntitySetProgress() { SetName = set });
				}

				// read sink params
				var nodes = doc.DocumentElement.SelectNodes("sinks/sink");
				if (nodes != null) {
					foreach (XmlNode sink in nodes) {
						var tab = new DataServiceTab();
						tab.ServiceName = sink.Attributes["name"].Value;
						tab.ServiceAddress = sink.Attributes["address"].Value;
						// Compared case-insensitively; any value other than true disables the
						// sink.
						tab.IsEnabled = sink.Attributes["enabled"].Value.ToLower() == "true";

						InitProgressInfo(tab);
						SyncContext.Current.Sinks.Add(tab);
						// The same tab goes into both lists, and SaveConfig writes only
						// CommitedSinks.
						SyncContext.Current.CommitedSinks.Add(tab);
					}
				}
			}

			ViewModelBase.Initializing = false;
		}

		/// <summary>
		/// Appends one progress entry per EntitySetType name except Unknown. Existing entries are
		/// kept, so a second call on the same tab duplicates them.
		/// </summary>
		public static void InitProgressInfo(DataServiceTab tab) {
			string[] setnames = Enum.GetNames(typeof(EntitySetType))
				.Where(d => d != "Unknown").ToArray();

			foreach (string name in setnames) {
				tab.SetProgresses.Add(new EntitySetProgress() { SetName = name });
			}
		}

		public static void SaveConfig() {
			string filepath = AppDataPath + @"\DataSources.config";
			
			var doc = new XmlDocument();
			// Built from scratch each time, so the file is fully overwritten with the current
			// context.
			doc.LoadXml("<root></root>");

			// source node
			var node = doc.CreateElement("source");
			doc.DocumentElement.AppendChild(node);

			var attr = doc.CreateAttribute("name");
			attr.Value = SyncContext.Current.Source.ServiceName;
			node.Attributes.Append(attr);

			attr = doc.CreateAttribute("address");
			attr.Value = SyncContext.Current.Source.ServiceAddress;
			node.Attributes.Append(attr);

			// index-source node
			if (MembershipPlusLuceneIndexer.HasIndicesToBuilt) {
				node = doc.CreateElement("index-source");
				doc.DocumentElement.AppendChild(node);

				attr = doc.CreateAttribute("name");
				attr.Value = SyncContext.Current.IndexSource.ServiceName;
				node.Attributes.Append(attr);

				attr = doc.CreateAttribute("address");
				attr.Value = SyncContext.Current.IndexSource.ServiceAddress;
				node.Attributes.Append(attr);

				attr = doc.CreateAttribute("out-dir");
				attr.Value = SyncContext.Current.IndexSource.IndexOutpuDir;
				node.Attributes.Append(attr);
			}

			// sinks node
			var sinks = doc.CreateElement("sinks");
			doc.DocumentElement.AppendChild(sinks);

			foreach (var tab in SyncContext.Current.CommitedSinks) {
				node = doc.CreateElement("sink");
				sinks.AppendChild(node);

				// name attribute
				attr = doc.CreateAttribute("name");
				attr.Value = tab.ServiceName;
				node.Attributes.Append(attr);

				// address attribute
				attr = doc.CreateAttribute("address");
				attr.Value = tab.ServiceAddress;
				node.Attributes.Append(attr);

				// enabled attribute
				attr = doc.CreateAttribute("enabled");
				attr.Value = tab.IsEnabled ? "true" : "false";
				node.Attributes.Append(attr);
			}

			// Written as UTF-8 with four-space indentation, and comments are not kept.
			var w = new XmlTextWriter(filepath, System.Text.Encoding.UTF8);
			w.Indentation = 4;
			w.Formatting = Formatting.Indented;
			FormatXml(doc, w, false);
			w.Flush();
			w.Close();
		}

		public static void FormatXml(XmlDocument doc, XmlWriter w, bool KeepComments) {
			w.WriteStartDocument();
			
			WriteNode(doc.DocumentElement, w, KeepComments);
		}

		/// <summary>
		/// Writes the element with its namespace when it has one, then its attributes, then its
		/// children. Text and CDATA are always written, comments and whitespace only when
		/// KeepComments is set, and elements recursively. Other node kinds are dropped.
		/// </summary>
		protected static void WriteNode(XmlNode n, XmlWriter w, bool KeepComments) {
			if (n.NamespaceURI != "")
				w.WriteStartElement(n.LocalName, n.NamespaceURI);
			else
				w.WriteStartElement(n.LocalName);

			foreach (XmlAttribute a in n.Attributes) {
				w.WriteStartAttribute(a.LocalName, a.NamespaceURI);
				w.WriteString(a.Value);
				w.WriteEndAttribute();
			}

			foreach (XmlNode c in n.ChildNodes) {
				if (c.NodeType == XmlNodeType.Text) {
					w.WriteString(c.InnerText);
				}

				else if (c.NodeType == XmlNodeType.CDATA) {
					w.WriteCData(c.InnerText);
				} 
				
				else if (KeepComments && c.NodeType == XmlNodeType.Comment) {
					w.WriteComment(c.InnerText);
				} 
				
				else if (KeepComments && c.NodeType == XmlNodeType.Whitespace) {
					w.WriteWhitespace(c.InnerText);
				}

				else if (c.NodeType == XmlNodeType.Element) {
					WriteNode(c, w, KeepComments);
				}
			}

			w.WriteEndElement();

		}
	}
}
