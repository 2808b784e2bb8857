// alfwebscraping: Grundskript, das MibelixWebView vor jedem Dokument lädt.
// Es stellt die Funktionen bereit, deren Aufrufe ScriptManager erzeugt, und schickt
// Meldungen als JSON { action, type, tagName, data } an den Host (WebMessage / WebRecordingMessage).

var mibelixInputDelay = 0;
var mibelixMutationObserver = null;

function mibelixPostMessage(action, type, tagName, data) {
    var message = { action: action, type: type || '', tagName: tagName || '', data: data || '' };
    if (window.chrome && window.chrome.webview) {
        window.chrome.webview.postMessage(JSON.stringify(message));
    }
}

// XPath (wie HtmlAgilityPack ihn bildet, z.B. /html[1]/body[1]/form[1]/input[1]) -> Element
function getElementByXPath(xpath) {
    return document.evaluate(xpath, document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue;
}

function fireEvent(element, name) {
    element.dispatchEvent(new Event(name, { bubbles: true }));
}

// Leerer propertyName: Inhalt setzen (value, bei Checkboxen checked mit einem Boolean)
function setInputValue(xpath, propertyName, value) {
    var element = getElementByXPath(xpath);
    if (!element) return false;

    element.focus();
    if (propertyName) {
        element[propertyName] = value;
    } else if (typeof value === 'boolean') {
        element.checked = value;
    } else if ('value' in element) {
        element.value = value;
    } else {
        element.textContent = value;
    }
    fireEvent(element, 'input');
    fireEvent(element, 'change');
    element.blur();
    return true;
}

// Option suchen, deren Eigenschaft (Standard: value, sonst auch der Text) dem Wert entspricht
function setSelectValue(xpath, propertyName, value) {
    var select = getElementByXPath(xpath);
    if (!select || !select.options) return false;

    for (var i = 0; i < select.options.length; i++) {
        var option = select.options[i];
        var found = propertyName
            ? String(option[propertyName]).trim() === value
            : option.value === value || option.text.trim() === value;
        if (found) {
            select.selectedIndex = i;
            fireEvent(select, 'change');
            return true;
        }
    }
    return false;
}

function setClick(xpath) {
    var element = getElementByXPath(xpath);
    if (!element) return false;

    element.click();
    return true;
}

function navigateFromLinkUrl(xpath) {
    var element = getElementByXPath(xpath);
    if (!element) return false;

    window.location.href = element.href || element.getAttribute('href');
    return true;
}

function setEmptyAction() {
}

// Nur-Lesen-Modus: Maus-Eingaben der Seite abschalten
function setNonePointerMode() {
    document.documentElement.style.pointerEvents = 'none';
}

function setInputDelay(delay) {
    mibelixInputDelay = delay;
}

// Meldet 'mutationObserverCallback', sobald unter dem Ziel Knoten eingefügt werden.
// Mit Ziel-Id: data ist diese Id (MutationId der Steuerdatei), danach endet die Beobachtung.
// Ohne Ziel-Id (Aufzeichnung): der ganze body, data ist die Id des geänderten Elements.
function startMutationObserver(targetId) {
    var target = targetId ? document.getElementById(targetId) : document.body;
    if (!target) return false;

    if (mibelixMutationObserver) mibelixMutationObserver.disconnect();

    mibelixMutationObserver = new MutationObserver(function (mutations) {
        for (var i = 0; i < mutations.length; i++) {
            var mutation = mutations[i];
            if (mutation.type !== 'childList') continue;

            if (targetId) {
                mibelixMutationObserver.disconnect();
                mibelixPostMessage('mutationObserverCallback', 'mutation', target.tagName.toLowerCase(), targetId);
                return;
            }
            if (mutation.target.id) {
                mibelixPostMessage('mutationObserverCallback', 'mutation', mutation.target.tagName.toLowerCase(), mutation.target.id);
            }
        }
    });
    mibelixMutationObserver.observe(target, { childList: true, characterData: true, subtree: true });
    return true;
}

// Aufzeichnung: Klicks und Eingaben als 'webRecordingEventHandler' melden (nur einmal je Dokument anhängen)
function setWebRecordingEventListener() {
    if (window.mibelixWebRecording) return;
    window.mibelixWebRecording = true;

    document.addEventListener('click', function (e) {
        var element = e.target;
        mibelixPostMessage('webRecordingEventHandler', 'click', element.tagName.toLowerCase(), element.outerHTML);
    }, true);

    document.addEventListener('change', function (e) {
        var element = e.target;
        mibelixPostMessage('webRecordingEventHandler', 'input', element.tagName.toLowerCase(), element.outerHTML);
    }, true);
}

// Aufzeichnung: der nächste Klick wählt das Ergebnis (die Tabelle um das Element oder das Element selbst)
function setWebRecordingResultEventListener() {
    // am window (vor den Aufzeichnungs-Listenern am document), damit dieser Klick nicht als 'click' gemeldet wird
    window.addEventListener('click', function onResultClick(e) {
        window.removeEventListener('click', onResultClick, true);
        e.preventDefault();
        e.stopPropagation();

        var element = e.target.closest('table') || e.target;
        mibelixPostMessage('webRecordingEventHandler', 'data', element.tagName.toLowerCase(), element.outerHTML);
    }, true);
}

function printMibelixLogo() {
    console.log('MIBELIX-WebScraping');
}

function logMibelixMessage(msg) {
    console.log('MIBELIX: ' + msg);
}
