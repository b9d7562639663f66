namespace SQLite.Net.Attributes { }
