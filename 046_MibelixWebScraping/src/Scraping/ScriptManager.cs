using System.Web;

namespace Mibelix.WebScraping.Scraping
{
	/// <summary>
	/// Builds JavaScript call strings for functions that must already be defined in the page. Only
	/// the value arguments are JavaScript-encoded; xpath, property names and ids go into single
	/// quotes as they are.
	/// </summary>
	internal static class ScriptManager
	{
		/// <summary>
		/// Initialisierungsskript für die Mutation des Documents
		/// </summary>
		/// <returns></returns>
		public static string GetScript_StartMutationObserver()
		{
			// An empty target id is passed as ''.
			var script = string.Format("startMutationObserver(''); ");

			return script;
		}

		/// <summary>
		/// Initialisierungsskript für die Mutation eines ID's
		/// </summary>
		/// <param name="targetId">Die Document-ID</param>
		/// <returns></returns>
		public static string GetScript_StartMutationObserver(string targetId)
		{
			var script = string.Format("startMutationObserver('{0}'); ", targetId);

			return script;
		}

		/// <summary>
		/// Skript für 'Wert eines Eingabefelds setzen'
		/// </summary>
		/// <param name="xpath">XPath des Elements.</param>
		/// <param name="value">Der zu setzende Wert.</param>
		/// <returns></returns>
		public static string GetScript_SetInputValue(string xpath, string value)
		{
			return GetScript_SetInputValue(xpath, "", value);
		}

		/// <summary>
		/// Skript für 'Wert einer Eigenschaft eines Eingabefelds setzen'
		/// </summary>
		/// <param name="xpath">XPath des Elements.</param>
		/// <param name="propertyName">auszuwertende Eigenschaft des Elements. Leerer Wert wird als Inhalt interpretiert.</param>
		/// <param name="value">Der zu setzende Wert.</param>
		/// <returns></returns>
		public static string GetScript_SetInputValue(string xpath, string propertyName, string value)
		{
			// An empty propertyName means the element's content is set, as the parameter
			// description states.
			var script = string.Format("setInputValue('{0}', '{1}', '{2}'); ", xpath, propertyName, HttpUtility.JavaScriptStringEncode(value));

			return script;
		}

		public static string GetScript_SetCheckBoxValue(string xpath, bool value)
		{
			return GetScript_SetCheckBoxValue(xpath, "", value);
		}

		public static string GetScript_SetCheckBoxValue(string xpath, string propertyName, bool value)
		{
			// The boolean is written without quotes, e.g. setInputValue('x', '', true), so the
			// script receives a real boolean and not a string.
			var script = string.Format("setInputValue('{0}', '{1}', {2}); ", xpath, propertyName, value.ToString().ToLower());

			return script;
		}

		/// <summary>
		/// Skript für 'ausgewählte Option einer Drop-Down-Liste setzen'
		/// </summary>
		/// <param name="xpath">XPath des Elements.</param>
		/// <param name="value">Die zu selektierende Element-Eigenschaft.</param>
		public static string GetScript_SetSelectValue(string xpath, string value)
		{
			return GetScript_SetSelectValue(xpath, "", value);
		}

		public static string GetScript_SetSelectValue(string xpath, string propertyName, string value)
		{
			return GetScript_SetSelectValue(xpath, propertyName, value, "");
		}

		public static string GetScript_SetSelectValue(string xpath, string propertyName, string value, string pattern)
		{
			// Each match of the pattern is replaced with "*", e.g. pattern "[0-9]" turns "A1B2"
			// into "A*B*". An empty pattern leaves the value unchanged.
			if (pattern != "")
				value = System.Text.RegularExpressions.Regex.Replace(value, pattern, "*");

			var script = string.Format("setSelectValue('{0}', '{1}', '{2}'); ", xpath, propertyName, HttpUtility.JavaScriptStringEncode(value));

			return script;
		}

		/// <summary>
		/// Skript Click-Element suchen und Click-Event setzen
		/// </summary>
		/// <param name="xpath">Xpath</param>
		public static string GetScript_SetClick(string xpath)
		{
			var script = string.Format("setClick('{0}'); ", xpath);

			return script;
		}

		public static string GetScript_NavigateFromLinkUrl(string elementXpath)
		{
			var script = string.Format("navigateFromLinkUrl('{0}'); ", elementXpath);

			return script;
		}

		/// <summary>
		/// Skript: Event-Action auf leer setzen
		/// </summary>
		public static string GetScript_SetEmptyAction()
		{
			var script = "setEmptyAction(); ";

			return script;
		}

		/// <summary>
		/// Skript: Pointer-Events auf none setzen
		/// </summary>
		public static string GetScript_SetNonePointerMode()
		{
			var script = "setNonePointerMode(); ";

			return script;
		}

		/// <summary>
		/// Skript: Setzt Input-Delay für die Codedatei-Aktionen
		/// </summary>
		/// <param name="delay">Wartezeit in Millisekunden</param>
		public static string GetScript_SetInputDelay(int delay)
		{
			// The delay is in milliseconds and is written as a plain number.
			var script = string.Format("setInputDelay({0}); ", delay);

			return script;
		}

		/// <summary>
		/// Skript: setzt den Message-Empfänger
		/// </summary>
		public static string GetScript_SetWebRecordingEventListener()
		{
			var script = "setWebRecordingEventListener(); ";

			return script;
		}

		public static string GetScript_SetWebRecordingResultEventListener()
		{
			var script = "setWebRecordingResultEventListener(); ";

			return script;
		}

		/// <summary>
		/// Skript: MIBELIX-Logo in die Konsole ausgeben
		/// </summary>
		public static string GetScript_PrintMibelixLogo()
		{
			var script = "printMibelixLogo(); ";

			return script;
		}

		/// <summary>
		/// Skript: Meldung in die Konsole ausgeben
		/// </summary>
		public static string GetScript_LogMibelixMessage(string msg)
		{
			var script = string.Format("logMibelixMessage('{0}'); ", HttpUtility.JavaScriptStringEncode(msg));

			return script;
		}

		/// <summary>
		/// Initialisierungsskript für die Mutation eines Documents
		/// </summary>
		/// <param name="targetId"></param>
		/// <returns></returns>
		public static string GetStartMutationObserverScript(string targetId)
		{
			var script = "";
			// The targetId becomes part of a CSS selector, so it must be a valid id selector. If
			// nothing matches, target is null.
			script += string.Format("var target = document.querySelector('#{0}'); ", targetId);
			// The observer posts a JSON message with action 'mutationObserverCallback' and the
			// target id to the host on the first childList mutation. It then disconnects, so the
			// callback fires at most once for each observer.
			script += @"

			console.log(target);

			var observer = new MutationObserver(function(mutations) {
				mutations.forEach(function(mutation) {
					console.log(mutation.type);
					console.log(mutation.target);
					console.log(mutation.target.id);

//if (mutation.target.id == "") {
//return;
//}

					if (mutation.type == 'childList') {
						var message = { action: 'mutationObserverCallback', data: mutation.target.id };
						var json = JSON.stringify(message);

						console.log(json);

						window.chrome.webview.postMessage(json);

observer.disconnect();

			console.log('endMutationObserver');
					}

				});
			});

			var config = {
				childList: true,
				characterData: true,
				subtree: true
			};

			observer.observe(target, config);

			console.log('startMutationObserver'); ";

			return script;
		}
	}
}
