// ws50033302: Bankspezifische Ergänzung zu alfwebscraping.js; diese Bank braucht keine eigenen Funktionen.
