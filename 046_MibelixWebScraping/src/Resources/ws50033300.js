// ws50033300: Bankspezifische Ergänzung zu alfwebscraping.js; diese Bank braucht keine eigenen Funktionen.
