// Stand-in for part of Unity's networking: WWW makes a real HTTP GET; LoadFromCacheOrDownload keeps what it
// fetched per (url, version). AssetBundle uses the stand-in's own format, not Unity's: a zip archive whose
// entry mainAsset.json names a GameObject and its components with field values, e.g.
// {"name": "Bundle", "components": [{"type": "LanguageBundle", "fields": {"languageTexts": ["english.txt"]}}]}.
// A TextAsset or TextAsset[] field takes entry names, each read as a TextAsset of that entry's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private static Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
		private AssetBundle bundle;

		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		/// <summary>
		/// The request finishes inside the constructor, so isDone is already true when it returns,
		/// whereas Unity's WWW downloads in the background and is polled or yielded on.
		/// </summary>
		public WWW(string url)
		{
			try
			{
				using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
				{
					if (response.IsSuccessStatusCode)
					{
						bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					}
					else
					{
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception exception)
			{
				error = exception.GetBaseException().Message;
			}
			isDone = true;
		}

		private WWW(byte[] cached)
		{
			bytes = cached;
			isDone = true;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// This cache is a static dictionary that lasts only for the life of the process,
			// whereas Unity keeps its cache on disk across runs.
			string key = version + "|" + url;
			byte[] cached;
			if (cache.TryGetValue(key, out cached))
			{
				return new WWW(cached);
			}
			WWW download = new WWW(url);
			if (download.error == null)
			{
				cache[key] = download.bytes;
			}
			return download;
		}

		public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && bytes != null)
				{
					bundle = AssetBundle.Read(bytes);
				}
				return bundle;
			}
		}

		public void Dispose()
		{
		}
	}

	public static class Caching
	{
		/// <summary>
		/// This is a fixed true, whereas Unity reports whether its cache is ready.
		/// </summary>
		public static bool ready { get { return true; } }
	}

	public class AssetBundle : Object
	{
		public Object mainAsset { get; private set; }

		internal static AssetBundle Read(byte[] data)
		{
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					JsonElement root = JsonDocument.Parse(ReadEntry(zip, "mainAsset.json")).RootElement;
					GameObject asset = new GameObject(root.GetProperty("name").GetString(), true);
					foreach (JsonElement description in root.GetProperty("components").EnumerateArray())
					{
						Component component = asset.AddComponent(FindType(description.GetProperty("type").GetString()));
						JsonElement fields;
						if (description.TryGetProperty("fields", out fields))
						{
							foreach (JsonProperty field in fields.EnumerateObject())
							{
								FieldInfo info = component.GetType().GetField(field.Name);
								info.SetValue(component, ReadValue(zip, info.FieldType, field.Value));
							}
						}
					}
					AssetBundle bundle = new AssetBundle();
					bundle.name = asset.name;
					bundle.mainAsset = asset;
					return bundle;
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("AssetBundle could not be read: " + exception.Message);
				return null;
			}
		}

		private static string ReadEntry(ZipArchive zip, string entryName)
		{
			using (StreamReader reader = new StreamReader(zip.GetEntry(entryName).Open()))
			{
				return reader.ReadToEnd();
			}
		}

		private static object ReadValue(ZipArchive zip, Type type, JsonElement value)
		{
			if (type == typeof(TextAsset))
			{
				if (value.ValueKind == JsonValueKind.Null)
				{
					return null;
				}
				TextAsset asset = new TextAsset(ReadEntry(zip, value.GetString()));
				asset.name = Path.GetFileNameWithoutExtension(value.GetString());
				return asset;
			}
			if (type == typeof(TextAsset[]))
			{
				List<TextAsset> assets = new List<TextAsset>();
				foreach (JsonElement each in value.EnumerateArray())
				{
					assets.Add((TextAsset)ReadValue(zip, typeof(TextAsset), each));
				}
				return assets.ToArray();
			}
			return JsonSerializer.Deserialize(value.GetRawText(), type, new JsonSerializerOptions { IncludeFields = true });
		}

		private static Type FindType(string typeName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			throw new ArgumentException("unknown component type " + typeName);
		}
	}
}
