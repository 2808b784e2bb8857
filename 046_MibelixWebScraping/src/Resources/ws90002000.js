// ws90002000: Bankspezifische Ergänzung zu alfwebscraping.js; diese Bank braucht keine eigenen Funktionen.
