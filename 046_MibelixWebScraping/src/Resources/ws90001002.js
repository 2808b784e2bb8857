// ws90001002: Bankspezifische Ergänzung zu alfwebscraping.js; diese Bank braucht keine eigenen Funktionen.
