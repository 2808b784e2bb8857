// ws50024024: Bankspezifische Ergänzung zu alfwebscraping.js; diese Bank braucht keine eigenen Funktionen.
