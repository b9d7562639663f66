// Stand-in for the Android host: the resource table. The device program loads aapt's R.txt and the res folder at start;
// the table maps each int id to its (type, name) and back, finds the resource files (layout, menu) and reads the
// values (strings, colours, dimensions, string arrays) of res/values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Runtime
{
	public static class ResourceTable
	{
		private static readonly Dictionary<int, (string Type, string Name)> _byId = new Dictionary<int, (string, string)>();
		private static readonly Dictionary<string, int> _byName = new Dictionary<string, int>();
		private static Dictionary<string, XElement> _values;
		private static readonly Dictionary<string, string> _files = new Dictionary<string, string>();

		public static string ResourceDirectory { get; private set; }

		/// <summary>Reads R.txt (lines "int layout activity_main 0x7f0b001c") and remembers the res folder.</summary>
		public static void Load(string rTxtPath, string resourceDirectory)
		{
			ResourceDirectory = resourceDirectory;
			_values = null;
			lock (_files)
				_files.Clear();
			foreach (var line in File.ReadLines(rTxtPath))
			{
				var parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 4 || parts[0] != "int" || parts[1] == "styleable")
					continue;
				var text = parts[3].Trim();
				var id = text.StartsWith("0x") ? int.Parse(text.Substring(2), NumberStyles.HexNumber) : int.Parse(text);
				Add(parts[1], parts[2], id);
			}
		}

		public static void Add(string type, string name, int id)
		{
			_byId[id] = (type, name);
			_byName[type + "/" + name] = id;
		}

		public static int GetId(string type, string name) => _byName.TryGetValue(type + "/" + name, out var id) ? id : 0;

		public static bool TryGet(int id, out string type, out string name)
		{
			var found = _byId.TryGetValue(id, out var entry);
			type = entry.Type;
			name = entry.Name;
			return found;
		}

		public static string GetName(int id) => _byId.TryGetValue(id, out var entry) ? entry.Name : null;

		public static string GetTypeName(int id) => _byId.TryGetValue(id, out var entry) ? entry.Type : null;

		/// <summary>The id of a reference such as "@+id/name", "@string/x", "@android:id/text1" (0 when unknown).</summary>
		public static int ParseReference(string reference)
		{
			if (string.IsNullOrEmpty(reference) || reference[0] != '@')
				return 0;
			var body = reference.TrimStart('@', '+');
			var slash = body.IndexOf('/');
			if (slash < 0)
				return 0;
			var type = body.Substring(0, slash);
			if (type.StartsWith("android:"))
				return 0;
			return GetId(type, body.Substring(slash + 1));
		}

		/// <summary>The file of a resource such as a layout or menu: res/&lt;type&gt;/&lt;name&gt;.xml, or any res/&lt;type&gt;-qualifier
		/// folder; file names are matched without regard to case (aapt's names are lower case).</summary>
		public static string FindFile(int id)
		{
			if (ResourceDirectory == null || !TryGet(id, out var type, out var name) || !Directory.Exists(ResourceDirectory))
				return null;
			lock (_files)
			{
				if (_files.Count == 0)
				{
					foreach (var folder in Directory.GetDirectories(ResourceDirectory).OrderBy(f => f.Length))
					{
						var folderType = Path.GetFileName(folder).Split('-')[0];
						foreach (var file in Directory.GetFiles(folder))
						{
							var key = folderType + "/" + Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
							if (!_files.ContainsKey(key))
								_files[key] = file;
						}
					}
				}
				return _files.TryGetValue(type + "/" + name.ToLowerInvariant(), out var path) ? path : null;
			}
		}

		/// <summary>The element of res/values/*.xml that declares the value (string, color, dimen, string-array, ...).</summary>
		public static XElement GetValue(string type, string name)
		{
			if (_values == null)
			{
				var values = new Dictionary<string, XElement>();
				var folder = ResourceDirectory == null ? null : Path.Combine(ResourceDirectory, "values");
				if (folder != null && Directory.Exists(folder))
				{
					foreach (var file in Directory.GetFiles(folder, "*.xml"))
					{
						foreach (var element in XDocument.Load(file).Root.Elements())
						{
							var elementType = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
							if (elementType == "string-array" || elementType == "integer-array")
								elementType = "array";
							values[elementType + "/" + (string)element.Attribute("name")] = element;
						}
					}
				}
				_values = values;
			}
			return _values.TryGetValue(type + "/" + name, out var value) ? value : null;
		}

		/// <summary>A string resource as the app sees it ('\n', '\'' and '\"' unescaped, @string references followed).</summary>
		public static string GetString(int id)
		{
			var name = GetName(id);
			return name == null ? null : GetString(name);
		}

		public static string GetString(string name)
		{
			var element = GetValue("string", name);
			return element == null ? null : Unescape(element.Value);
		}

		/// <summary>A literal or a "@string/name" reference, as found in layout and menu files.</summary>
		public static string ResolveText(string text)
		{
			if (text != null && text.StartsWith("@string/"))
				return GetString(text.Substring("@string/".Length)) ?? text;
			return text;
		}

		public static string[] GetStringArray(int id)
		{
			var element = GetValue("array", GetName(id) ?? string.Empty);
			return element?.Elements("item").Select(i => ResolveText(Unescape(i.Value))).ToArray() ?? new string[0];
		}

		/// <summary>A colour resource as ARGB (#RGB, #ARGB, #RRGGBB, #AARRGGBB, or a reference to another colour).</summary>
		public static int GetColor(int id)
		{
			var element = GetValue("color", GetName(id) ?? string.Empty);
			return element == null ? 0 : ParseColor(element.Value.Trim());
		}

		public static int ParseColor(string text)
		{
			if (text.StartsWith("@color/"))
				return GetColor(GetId("color", text.Substring("@color/".Length)));
			if (!text.StartsWith("#"))
				return 0;
			var hex = text.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			if (hex.Length == 6)
				hex = "FF" + hex;
			return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber));
		}

		/// <summary>A dimension resource in pixels (the stand-in's screen has a density of 1).</summary>
		public static int GetDimensionPixelSize(int id)
		{
			var element = GetValue("dimen", GetName(id) ?? string.Empty);
			if (element == null)
				return 0;
			var digits = new string(element.Value.Trim().TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			return double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? (int)Math.Round(value) : 0;
		}

		private static string Unescape(string text)
		{
			text = text.Trim();
			if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
				text = text.Substring(1, text.Length - 2);
			return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");
		}
	}
}
