/*
 * Loads an XML control file into a ControlFile object, checks it against the chosen route and the
 * global data source values, and then steps through that route's pages one call at a time.
 * LoadControlFile comes first: it sets ControlRoute and the parsed file, which CurrentRoute,
 * CurrentRouteMapping and page stepping read. Callers then call NextControlPage repeatedly, with
 * CurrentPage and CurrentPageIndex holding the position. Outcomes and errors are reported through
 * the four events rather than through exceptions. SaveControlFile writes a ControlFile back as
 * indented XML.
 */
using Mibelix.WebScraping.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	public class ControlFileHandler
	{
		/// <summary>
		/// Raised after a successful load with the parsed version values, and after a failed load
		/// only when it was a version check, then with Error set.
		/// </summary>
		public event EventHandler<ControlFileLoadedEventArgs> ControlFileLoaded;
		/// <summary>
		/// Raised by NextControlPage for each page found, with its id and the new index.
		/// </summary>
		public event EventHandler<NextControlPageLoadedEventArgs> NextControlPageLoaded;
		/// <summary>
		/// Raised by GetNextControlPage once the last route page has been passed while the route is
		/// not yet marked completed.
		/// </summary>
		public event EventHandler<ControlRouteCompletedEventArgs> ControlRouteCompleted;
		/// <summary>
		/// Raised for a failed load that was not a version check and for each failing check in
		/// CheckRoutes and CheckDataSourceValues.
		/// </summary>
		public event EventHandler<ScrapingErrorOccurredEventArgs> ScrapingErrorOccurred;

		/**
		 * Steuerdatei
		 */
		private ControlFile _controlFile = null;

		/**
		 * Steuerdatei-Quelltext
		 */
		private string _controlFileSource = "";

		/**
		 * Ausgewähle Route
		 */
		public string ControlRoute { get; private set; } = "default";

		/**
		 * Aktuelle Seite
		 */
		public ControlPage CurrentPage { get; private set; } = null;

		/**
		 * Aktueller Seiten-Index
		 */
		public int CurrentPageIndex { get; private set; } = -1;

		/**
		 * Gibt an dass die Route vollständig durchlaufen wurde
		 */
		public bool CurrentRouteCompleted { get; private set; } = false;

		/// <summary>
		/// Gibt an ob eine Steuerdatei geladen wurde
		/// </summary>
		public bool HasControlFile
		{
			get => _controlFile != null;
		}

		/// <summary>
		/// Aktuelle Route
		/// </summary>
		public ControlRoute CurrentRoute
		{
			// Looked up anew on each access by exact, case-sensitive name; with duplicate names
			// the first route wins, and an unknown name gives null.
			get => _controlFile.Routes.Where(x => x.Name == ControlRoute).FirstOrDefault();
		}

		/// <summary>
		/// Aktuelle Seiten-Mapping
		/// </summary>
		public string[] CurrentRouteMapping
		{
			get
			{
				string[] result = new string[0];
				// The mapping text is comma-separated with no trimming, e.g. "a,b" gives
				// ["a","b"]; a route without a mapping gives an empty array.
				ControlMapping mapping = _controlFile.Mappings.Where(x => x.RouteName == ControlRoute).FirstOrDefault();

				if (mapping != null)
					result = mapping.Text.Split(',');

				return result;
			}
		}

		/// <summary>
		/// Gibt den Action-Mindestwartezeitwert der aktuellen Seite in Millisekunden aus
		/// </summary>
		public int ExecutionDelay
		{
			get
			{
				// A positive page delay beats a positive file delay, and the application setting
				// applies only when both are zero or less; e.g. file 500 and page 0 give 500, page
				// 200 gives 200.
				int delay = 0;

				if (_controlFile != null)
				{
					if (_controlFile.Delay > 0)
						delay = _controlFile.Delay;

					if (CurrentPage != null)
					{
						if (CurrentPage.Delay > 0)
							delay = CurrentPage.Delay;
					}
				}

				if (delay == 0)
					delay = AppGlobal.Settings.ExecutionDelay;

				return delay;
			}
		}

		/**
		 * Nur Steuerdatei-Version prüfen
		 */
		public void CheckControlFileVersion(string path)
		{
			// The empty route skips CheckControlFile, and true sends a failure to
			// ControlFileLoaded with Error instead of to ScrapingErrorOccurred.
			LoadControlFile(path, "", true);
		}

		/**
		 * Lädt eine Steuerdatei
		 */
		public void LoadControlFile(string path, string route, bool checkVersion)
		{
			// Set before the try block, so CurrentRoute uses the new name even when loading fails.
			ControlRoute = route;

			try
			{
				_controlFileSource = File.ReadAllText(path);

				XmlSerializer mySerializer = new XmlSerializer(typeof(ControlFile));

				// Unknown attributes and elements are logged by the two handlers below and then
				// skipped by the serializer instead of stopping it.
				mySerializer.UnknownAttribute += XmlSerializer_UnknownAttribute;
				mySerializer.UnknownElement += new XmlElementEventHandler(XmlSerializer_UnknownElement);

				XmlReaderSettings settings = new XmlReaderSettings();

				// The same text kept in _controlFileSource is what the catch block reparses for
				// version values.
				using (XmlReader reader = XmlReader.Create(new StringReader(_controlFileSource), settings))
				{
					_controlFile = (ControlFile)mySerializer.Deserialize(reader);
				}

				AppSupport.WriteLog($"ControlFileHandler: Steuerdatei geladen, {_controlFile.GetLogVersion()}");
				AppSupport.WriteDebugLog($"{path}\r\n{_controlFileSource}");

				ControlFileLoaded?.Invoke(this, new ControlFileLoadedEventArgs()
				{
					ControlFileSource = _controlFileSource,
					Version = _controlFile.Version,
					MinDllVersion = _controlFile.MinDllVersion
				});

				// Steuerdatei checken
				if (ControlRoute != "") CheckControlFile();
			}
			catch (Exception error)
			{
				// Reached by any failure here, including a file read error, a deserialization
				// error, or an exception thrown from a ControlFileLoaded handler or from the
				// checks.
				AppSupport.WriteErrorLog(error);

				//
				// XML-Daten fehlerhaft
				//

				// Versionsnummer extrahieren
				string version = "";
				string minDllVersion = "";

				// A lenient reparse: XML that is well-formed but does not fit ControlFile still
				// yields the root's version and mindllversion. A missing attribute gives an empty
				// string, and malformed XML leaves both values empty.
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(_controlFileSource);

					XmlElement rootNode = doc.DocumentElement;
					version = rootNode.GetAttribute("version");
					minDllVersion = rootNode.GetAttribute("mindllversion");
				}
				catch (XmlException)
				{
				}

				// Es geht nur um die Steuerdatei-Version?
				if (checkVersion)
				{
					ControlFileLoaded?.Invoke(this, new ControlFileLoadedEventArgs()
					{
						ControlFileSource = _controlFileSource,
						Version = version,
						MinDllVersion = minDllVersion,
						Error = error
					});
				}
				// Steuerdatei laden
				else
				{
					ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs()
					{
						Error = error.ToString()
					});
				}
			}
		}

		private void XmlSerializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			string result = $"ControlFileHandler: XmlSerializer: Unbekanntes Attribut '{e.Attr.Name}' in Zeile {e.LineNumber}";
			AppSupport.WriteLog(result);
		}

		private void XmlSerializer_UnknownElement(object sender, XmlElementEventArgs e)
		{
			string result = $"ControlFileHandler: XmlSerializer: Unbekanntes Element '{e.Element.Name}' in Zeile {e.LineNumber}";
			AppSupport.WriteLog(result);
		}

		/**
		 * Speichert eine Steuerdatei
		 */
		public void SaveControlFile(string path, ControlFile controlFile)
		{
			try
			{
				XmlSerializer mySerializer = new XmlSerializer(typeof(ControlFile));

				// Mapping the empty prefix to the empty namespace keeps the serializer from adding
				// xsi and xsd namespace declarations to the root.
				XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
				xmlns.Add("", "");

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.IndentChars = "\t";
				settings.Indent = true;

				// Overwrites any file at path. Errors are only logged, not rethrown.
				using (XmlWriter writer = XmlWriter.Create(path, settings))
				{
					mySerializer.Serialize(writer, controlFile, xmlns);
				}
			}
			catch (Exception error)
			{
				AppSupport.WriteErrorLog(error);
			}
		}

		/**
		 * Nächste Seite ausgeben 
		 */
		public bool NextControlPage()
		{
			// CurrentPage takes the result even when it is null, so it is null after the route
			// ends.
			CurrentPage = GetNextControlPage();

			if (CurrentPage != null)
			{
				// The pre-increment advances CurrentPageIndex inside the log text, so the log and
				// the event carry the new index. The index moves only when a page was found.
				AppSupport.WriteLog($"ControlFileHandler_NextControlPage: {++CurrentPageIndex}, {CurrentPage.Id}");
				NextControlPageLoaded?.Invoke(this, new NextControlPageLoadedEventArgs() { PageId = CurrentPage.Id, PageIndex = CurrentPageIndex });
			}

			return CurrentPage != null;
		}

		private ControlPage GetNextControlPage()
		{
			ControlRoutePage routePage = null;
			ControlPage result = null;

			// True once the index has reached the last route page, e.g. index 3 of four pages. An
			// empty route is ended at once, because the starting -1 equals Count - 1.
			if (CurrentPageIndex == CurrentRoute.Pages.Count - 1 || CurrentRouteCompleted)
			{
				AppSupport.WriteLog($"ControlFileHandler_GetNextControlPage: {CurrentPageIndex}");

				// If the current page has HasDataIterator set, completion is never marked, so
				// every later call at the end raises the event again.
				if (!CurrentRouteCompleted)
				{
					// Alle Iterationen durchlaufen?

					ControlRouteCompleted?.Invoke(this, new ControlRouteCompletedEventArgs());
				}

				// Steuerdatei-Seite hat kein Iterator?
				if (CurrentPage != null)
				{
					// Once marked, later calls return null without raising the event.
					if (!CurrentPage.HasDataIterator)
						CurrentRouteCompleted = true;
				}

				return null;
			}
			else
			{
				// Finds the route page at CurrentPageIndex + 1: from -1 the one at ipage 0 is
				// taken, from 1 the one at ipage 2.
				for (int ipage = 0; ipage < CurrentRoute.Pages.Count; ipage++)
				{
					routePage = CurrentRoute.Pages[ipage];

					if (ipage <= CurrentPageIndex)
						continue;

					// A route page id without a page definition yields null, which ends stepping
					// like reaching the end but without the completion event.
					result = _controlFile.Pages.Where(x => x.Id == routePage.Id).FirstOrDefault();
					break;
				}

				return result;
			}
		}

		/**
		 * Prüft, ob es eine nächste Steuerdatei-Seite gibt 
		 */
		public bool HasNextControlPage()
		{
			// Does the same lookup without moving CurrentPage or the index, but at a route's end
			// it also raises ControlRouteCompleted and may set CurrentRouteCompleted.
			ControlPage controlPage = GetNextControlPage();

			return controlPage != null;
		}

		/// <summary>
		/// Prüft ob die geladene Steuerdatei gültige Eigenschaftsnamen enthält
		/// </summary>
		private void CheckControlFile()
		{
			if (_controlFile == null) return;

			// Both checks only raise events, so a missing or empty route is reported and the data
			// source check still runs.
			CheckRoutes(); // Routenverfügbarkeit prüfen
			CheckDataSourceValues(); // DataSource-Werte prüfen
		}

		private void CheckMinDllVersion()
		{
			if (_controlFile.MinDllVersion == "") return;

			Version controlMinVersion = null;
			Version.TryParse(_controlFile.MinDllVersion, out controlMinVersion);

			Version appVersion = AppSupport.AppVersion();
			if (controlMinVersion > appVersion)
			{
				ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs()
				{
					Error = $"MinDllVersion '{_controlFile.MinDllVersion}' ist erforderlich. DllVersion: '{appVersion.ToString(4)}'"
				});
			}
		}

		/// <summary>
		/// Prüft, ob die konfigurierte Route verfügbar ist
		/// </summary>
		private void CheckRoutes()
		{
			if (CurrentRoute == null)
			{
				ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs()
				{
					Error = $"Route '{ControlRoute}' nicht gefunden."
				});
			}

			// Checked separately: an unknown route raises only the first error, and an existing
			// route without pages raises only the second.
			if (CurrentRoute != null && CurrentRoute.IsEmpty)
			{
				ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs()
				{
					Error = $"Route '{ControlRoute}' ist leer."
				});
			}
		}

		private void CheckDataSourceValues()
		{
			if (_controlFile == null) return;

			StringBuilder errors = new StringBuilder();
			ControlPage controlPage = null;

			// Every route of the file is checked, not just the chosen one.
			foreach (ControlRoute item in _controlFile.Routes)
			{
				foreach (ControlRoutePage routePage in item.Pages)
				{
					controlPage = _controlFile.Pages.Where(x => x.Id == routePage.Id).FirstOrDefault();
					// Route page ids without a page definition are skipped.
					if (controlPage == null) continue;

					foreach (ControlElement element in controlPage.Elements)
					{
						// InnerText prüfen
						if (element.IsInnerTextDataSource)
						{
							string key = element.InnerTextDataSourceKey;

							// Only the key's presence counts; a key set to an empty string passes.
							if (!AppGlobal.DataSourceValues.ContainsKey(key))
								errors.AppendLine($"DataSource-Wert '{key}' wurde nicht gesetzt.");
						}

						// Attribute prüfen
						foreach (KeyValuePair<string, ControlAttribute> attrib in element.Attributes)
						{
							if (attrib.Value.IsValueDataSource)
							{
								string key = attrib.Value.ValueDataSourceKey;

								if (!AppGlobal.DataSourceValues.ContainsKey(key))
									errors.AppendLine($"DataSource-Wert '{key}' wurde nicht gesetzt.");
							}
						}

						// Actions prüfen
						foreach (ControlAction action in element.Actions)
						{
							if (action.IsValueDataSource)
							{
								string key = action.ValueDataSourceKey;

								if (!AppGlobal.DataSourceValues.ContainsKey(key))
									errors.AppendLine($"DataSource-Wert '{key}' wurde nicht gesetzt.");
							}
						}
					}
				}
			}

			// All missing keys go out in one event, one line per use, so a key used in several
			// places is listed once for each use.
			if (errors.Length > 0)
			{
				ScrapingErrorOccurred?.Invoke(this, new ScrapingErrorOccurredEventArgs()
				{
					Error = errors.ToString()
				});
			}
		}

		/// <summary>
		/// Erstellt eine Test-Steuerdatei
		/// </summary>
		/// <param name="path"></param>
		public void CreateTestControlFile(string path)
		{
			// Builds a sample in memory and writes it with SaveControlFile: route default lists
			// four page ids, only page1 is defined, and route alt has no pages.
			ControlFile page = new ControlFile();
			page.Version = "1";

			page.Routes = new List<ControlRoute>();
			ControlRoute r1 = new ControlRoute();
			page.Routes.Add(r1);
			r1.Name = "default";
			r1.StartUrl = "https://portal.example";
			r1.Pages = new List<ControlRoutePage>();
			r1.Pages.Add(new ControlRoutePage() { Id = "page1" });
			r1.Pages.Add(new ControlRoutePage() { Id = "page2" });
			r1.Pages.Add(new ControlRoutePage() { Id = "page3" });
			r1.Pages.Add(new ControlRoutePage() { Id = "page4" });

			page.Pages = new List<ControlPage>();
			ControlPage p1 = new ControlPage();
			page.Pages.Add(p1);
			p1.Id = "page1";
			p1.Optional = true;
			p1.Url = "https://portal.example";

			p1.Elements = new List<ControlElement>();
			ControlElement el11 = new ControlElement();
			p1.Elements.Add(el11);
			el11.Description = "Benutzername";
			el11.Name = "input";
			el11.InnerText = "";

			el11.Attributes = new ControlAttributes();
			// These setters store the entries under the keys id, type and name.
			el11.Attributes.Id = new ControlAttribute { Value = "tbUsername" };
			el11.Attributes.Type = new ControlAttribute { Value = "text" };
			el11.Attributes.Name = new ControlAttribute { Value = "tbUsername" };

			ControlElement el12 = new ControlElement();
			p1.Elements.Add(el12);
			el12.Description = "Kennwort";
			el12.Name = "input";
			el12.InnerText = "";

			el12.Attributes = new ControlAttributes();
			el12.Attributes.Id = new ControlAttribute { Value = "tbUserpass" };
			el12.Attributes.Type = new ControlAttribute { Value = "password" };
			el12.Attributes.Name = new ControlAttribute { Value = "tbUserpass" };

			ControlRoute r2 = new ControlRoute();
			page.Routes.Add(r2);
			r2.Name = "alt";
			r2.StartUrl = "https://portal.example/data";

			SaveControlFile(path, page);
		}
	}
}
