/*
 * Exercises localisation: Language assets parsed from ID-block text, a LanguageManager that picks
 * a language from the saved index or the system language and falls back to the first language,
 * local translation files, and a language pack fetched over HTTP. Lang builds Language objects.
 * Manager adds a manager under the scene root and subscribes OnUpdated, so that updates records
 * each LanguageUpdatedEvent. Serve hosts a descriptor and a zipped pack on a loopback port and
 * logs each requested path. Dispose unsubscribes the handler and stops that server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Strings, languages, local translations and language-pack updates.
public class LanguageTests : SceneTest
{
	/// <summary>
	/// Language names raised by LanguageUpdatedEvent while OnUpdated is attached; tests clear it
	/// before the key press they check.
	/// </summary>
	private readonly List<string> updates = new List<string>();
	/// <summary>
	/// Set only by Serve, so it stays null in tests that host nothing, and Dispose checks for that.
	/// </summary>
	private HttpListener server;
	/// <summary>
	/// Request paths in arrival order; the listener task appends under a lock on this list, and the
	/// test thread reads it.
	/// </summary>
	private readonly List<string> requests = new List<string>();

	/// <summary>
	/// Builds a Language that is not saved as an asset. Its asset name is the display name with
	/// spaces and parentheses removed, so "Portuguese (Brazil)" becomes "PortugueseBrazil", the
	/// stem of the _reformatted.txt file and the lower-cased translations file.
	/// </summary>
	public static Language Lang(string name, string text)
	{
		Language language = ScriptableObject.CreateInstance<Language>();
		language.name = name.Replace(" ", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
		language.languageName = name;
		language.textStrings = new TextAsset(text);
		return language;
	}

	private void OnUpdated(string languageName)
	{
		updates.Add(languageName);
	}

	public override void Dispose()
	{
		// The event is static, so a handler left attached would go on filling this instance's list
		// when later tests raise it.
		LanguageManager.LanguageUpdatedEvent -= OnUpdated;
		if (server != null)
		{
			// Stopping the listener makes the GetContext call blocked in Serve's task throw, which
			// ends that task.
			server.Stop();
		}
		base.Dispose();
	}

	[Fact]
	public void StringsAreReadFromIDBlocksAndTheMobileOverlayReplacesIDs()
	{
		// Covers the parser's edge cases. An ID line may carry a label after the number. Lines are
		// trimmed, and "  Hello  " and "  world " join as "Hello\nworld" without the trailing
		// blank line. A repeated !2 keeps its first text, !0 is not stored, and "!x" logs a read
		// error.
		Language language = Lang("English", "!1 Title\n  Hello  \n  world \n\n!2\nBye\n!2\nDuplicate\n!0\nZero\n!x\n");
		// The first Init ignores this overlay because MobileBuild does not yet report a mobile
		// build.
		language.mobileTextOverlay = new TextAsset("!2\nTap\n!5\nNew\n");
		language.Init();
		string text;
		Assert.True(language.GetTextByID(1, out text));
		Assert.Equal("Hello\nworld", text);
		language.GetTextByID(2, out text);
		Assert.Equal("Bye", text);
		Assert.False(language.GetTextByID(0, out text));
		// IDs come back sorted and without duplicates, and neither 0 nor the unreadable block is
		// listed.
		Assert.Equal(new int[] { 1, 2 }, language.GetDefinedTextIDs());
		Assert.Contains("Unable to read text ID from '!x", TakeLog());

		Singleton<MobileBuild>.Instance.isMobileBuild = true;
		// Init has to run again after the flag changes; the overlay then replaces ID 2 and adds ID
		// 5, which the base text lacks.
		language.Init();
		language.GetTextByID(2, out text);
		Assert.Equal("Tap", text);
		Assert.True(language.GetTextByID(5, out text));
	}

	[Fact]
	public void AnotherLanguageIsReformattedInTheProfileOfTheFirst()
	{
		// The two empty lines between Hello and !2 become trailingEmptyLineCount 2 on the first
		// profile element.
		Language english = Lang("English", "!1 Greeting\nHello\n\n\n!2\nBye\n!3\nThird\n");
		// German orders its blocks differently and leaves !3 empty.
		Language german = Lang("German", "!2\nTschüss\n!1\nHallo\n!3\n");
		english.Init();
		german.Init();
		Language.TextProfileElement[] profile = english.GetTextProfileNoOverlay();
		Assert.Equal(3, profile.Length);
		Assert.Equal("!1 Greeting", profile[0].textIDLine);
		Assert.Equal(2, profile[0].trailingEmptyLineCount);
		string nl = Environment.NewLine;
		// The output follows English's block order, ID lines and blank-line counts, and uses
		// Environment.NewLine. German's empty !3 is filled with English's "Third".
		Assert.Equal("!1 Greeting" + nl + "Hallo" + nl + nl + nl + "!2" + nl + "Tschüss" + nl + "!3" + nl + "Third" + nl,
			german.ReformatUsingTextProfile(profile, english));
	}

	private LanguageManager Manager(params Language[] languages)
	{
		// Adding under the scene root means the manager starts with Start or, if the root is
		// already active, on the following frames; callers set its fields before either.
		LanguageManager manager = Add<LanguageManager>("LanguageManager");
		manager.supportedLanguages = languages;
		LanguageManager.LanguageUpdatedEvent += OnUpdated;
		return manager;
	}

	[Fact]
	public void ManagerPicksLanguagesFallsBackAndSavesTheIndexOnQuit()
	{
		Language english = Lang("English", "!1\nHello\n!2\nOnly English\n");
		english.fontInfo = ScriptableObject.CreateInstance<CCFont>();
		english.outlineMinimum = 0.2f;
		Language portuguese = Lang("Portuguese", "!1\nOlá\n");
		LanguageBundle bundle = Add<LanguageBundle>("DefaultLanguageBundle");
		// Bundle texts line up with supportedLanguages by index. The null entry keeps English's
		// own text, entry 1 replaces Portuguese's text with "Oi", and the third entry has no
		// language to go to. The single overlay goes to English.
		bundle.languageTexts = new TextAsset[] { null, new TextAsset("!1\nOi\n"), new TextAsset("!1\nExtra\n") };
		bundle.mobileOverlays = new TextAsset[] { new TextAsset("!1\nEi\n") };
		LanguageManager manager = Manager(english, portuguese);
		// Keeps this manager from fetching a pack, so only the bundle and built-in texts apply.
		manager.retrieveExternalLanguagePack = false;
		// No index is saved in this test, so the system language selects index 1.
		Application.systemLanguage = SystemLanguage.Portuguese;
		Start();
		Frames(1);
		Assert.Equal(1, manager.currentLanguageIndex);
		Assert.Equal("Oi", manager.GetTextByID(1));
		Assert.Equal("!1\nEi\n", english.mobileTextOverlay.text);
		// ID 2 exists only in English, so the lookup falls back to the first language.
		Assert.Equal("Only English", manager.GetTextByID(2));
		// An unknown positive ID returns a marker that contains the ID, and a negative ID returns
		// an empty string.
		Assert.Equal("missing text for *99!", manager.GetTextByID(99));
		Assert.Equal(string.Empty, manager.GetTextByID(-1));
		// Passing true reads from the first language (text, font, outline) whatever the current
		// one is.
		Assert.Equal("Hello", manager.GetTextByID(1, true));
		Assert.Same(english.fontInfo, manager.GetCurrentCCFont(true));
		Assert.Equal(0.2f, manager.GetCurrentFontOutlineMinimum(true));

		updates.Clear();
		// Alpha1 selects the first language and raises the event once with its name.
		Press(KeyCode.Alpha1);
		Assert.Equal(new string[] { "English" }, updates);
		Press(KeyCode.Minus);
		// Minus moves the index from 0 to 11, which has no supported language. Every getter then
		// returns an empty or default value: no name, font or texture, outline and edge 0.1 to
		// 0.35, unit label scale, and empty text.
		Assert.Equal(11, manager.currentLanguageIndex);
		Assert.Equal(string.Empty, manager.GetCurrentLanguageName());
		Assert.Null(manager.GetCurrentCCFont());
		Assert.Null(manager.GetCurrentFontTexture());
		Assert.Equal(0.1f, manager.GetCurrentFontOutlineMinimum());
		Assert.Equal(0.35f, manager.GetCurrentFontOutlineMaximum());
		Assert.Equal(0.1f, manager.GetCurrentFontEdgeMinimum());
		Assert.Equal(0.35f, manager.GetCurrentFontEdgeMaximum());
		Assert.Equal(Vector3.one, manager.GetCurrentLabelScaleFactor());
		Assert.Equal(string.Empty, manager.GetTextByID(1));
		Frames(1);
		Press(KeyCode.Equals);
		Assert.Equal(12, manager.currentLanguageIndex);
		Application.Quit();
		// Equals moved the index up to 12, and quitting writes that index to the "language" pref.
		Assert.Equal(12, PlayerPrefs.GetInt("language"));
	}

	[Fact]
	public void SavedIndexWinsAndLocalTranslationsAreWrittenAndRead()
	{
		// The saved index takes priority over the German system language.
		PlayerPrefs.SetInt("language", 1);
		Application.systemLanguage = SystemLanguage.German;
		Language english = Lang("English", "!1\nHello\n!2\nTwo\n");
		Language portuguese = Lang("Portuguese (Brazil)", "!1\nOlá\n");
		LanguageManager manager = Manager(english, portuguese);
		// The test starts no server for this URL.
		manager.latestTextURL = "http://127.0.0.1:9/unused";
		// Makes startup write each non-English language in English's profile to <asset
		// name>_reformatted.txt in the data folder, which gives Portuguese English's ID 2 block.
		manager.outputFormattedNonEnglishFiles = true;
		Start();
		Frames(1);
		Assert.Equal(1, manager.currentLanguageIndex);
		Assert.True(Directory.Exists(Path.Combine(dataPath, "translations")));
		// Carriage returns are stripped because the writer uses Environment.NewLine.
		Assert.Equal("!1\nOlá\n!2\nTwo\n", File.ReadAllText(Path.Combine(dataPath, "PortugueseBrazil_reformatted.txt")).Replace("\r", string.Empty));

		File.WriteAllText(Path.Combine(dataPath, "translations", "portuguesebrazil.txt"), "!1\nTraduzido\n");
		// A fresh manager under the already active root starts again with the same Language
		// objects and saved index, and picks up the new local file within one frame.
		UnityEngine.Object.DestroyImmediate(manager.gameObject);
		manager = Manager(english, portuguese);
		Frames(1);
		Assert.Equal("Traduzido", manager.GetTextByID(1));
	}

	/// <summary>
	/// Reserves a free loopback port by binding a TcpListener to port 0 and releasing it, builds
	/// the pack zip in memory, and serves it on that port, returning the base URL. Only /pack.txt
	/// (the descriptor) and /pack_standalone.unity3d (the zip) answer 200; any other path gets an
	/// empty 404.
	/// </summary>
	private string Serve()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		MemoryStream zip = new MemoryStream();
		// leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
		// archive is what finishes the zip, so ToArray is only called later, per request.
		using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
		{
			Dictionary<string, string> entries = new Dictionary<string, string>();
			// The main asset describes a LanguageBundle whose languageTexts name the two entries
			// in supportedLanguages order; the Portuguese entry adds an ID 2.
			entries["mainAsset.json"] = "{\"name\": \"Pack\", \"components\": [{\"type\": \"LanguageBundle\", \"fields\": {\"languageTexts\": [\"english.txt\", \"portuguese.txt\"]}}]}";
			entries["english.txt"] = "!1\nHello from the pack\n";
			entries["portuguese.txt"] = "!1\nOlá do pacote\n!2\nDois\n";
			foreach (KeyValuePair<string, string> entry in entries)
			{
				using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entry.Key).Open()))
				{
					writer.Write(entry.Value);
				}
			}
		}
		server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		Task.Run(() =>
		{
			// Serves one request per loop until Stop, when GetContext throws and the task returns.
			while (server.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = server.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string path = context.Request.Url.AbsolutePath;
				lock (requests)
				{
					requests.Add(path);
				}
				// Later assertions read the descriptor "3|12" as pack version 3 and a 12KB pending
				// update.
				byte[] body = path == "/pack.txt" ? Encoding.UTF8.GetBytes("3|12") : (path == "/pack_standalone.unity3d" ? zip.ToArray() : null);
				context.Response.StatusCode = body == null ? 404 : 200;
				// A 404 writes zero bytes from an empty array.
				context.Response.OutputStream.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
				context.Response.Close();
			}
		});
		// Callers append "pack.txt" for the descriptor and "pack" as the pack base, which the
		// manager requests with the _standalone.unity3d suffix.
		return "http://127.0.0.1:" + port + "/";
	}

	[Fact]
	public void LanguagePackIsDownloadedCachedAndLocalTranslationsLoadAfterIt()
	{
		string url = Serve();
		Directory.CreateDirectory(Path.Combine(dataPath, "translations"));
		// The local Portuguese file exists before the manager starts, so it can apply on top of
		// the downloaded pack.
		File.WriteAllText(Path.Combine(dataPath, "translations", "portuguese.txt"), "!1\nLocal\n");
		Language english = Lang("English", "!1\nHello\n");
		Language portuguese = Lang("Portuguese", "!1\nOlá\n");
		LanguageManager manager = Manager(english, portuguese);
		manager.latestTextDescriptorURL = url + "pack.txt";
		manager.latestTextURL = url + "pack";
		Start();
		Frames(4);
		Assert.Contains("Language bundle update pending (12KB)", TakeLog());
		// The descriptor's version is stored once the pack is in place.
		Assert.Equal(3, PlayerPrefs.GetInt("langpackversion"));
		// The pack replaced English's built-in text.
		Assert.Equal("Hello from the pack", manager.GetTextByID(1, true));
		string text;
		portuguese.GetTextByID(1, out text);
		Assert.Equal("Local", text);
		// The pack's ID 2 is gone, so the local file replaced Portuguese's whole text rather than
		// merging by ID.
		Assert.False(portuguese.GetTextByID(2, out text));

		UnityEngine.Object.DestroyImmediate(manager.gameObject);
		manager = Manager(english, portuguese);
		manager.latestTextDescriptorURL = url + "pack.txt";
		manager.latestTextURL = url + "pack";
		Frames(4);
		Assert.Contains("Language bundle is up to date.", TakeLog());
		// The second manager requested only the descriptor: with the stored version 3 matching,
		// the pack was not downloaded again.
		Assert.Equal(new string[] { "/pack.txt", "/pack_standalone.unity3d", "/pack.txt" }, requests);

		UnityEngine.Object.DestroyImmediate(manager.gameObject);
		manager = Manager(english, portuguese);
		manager.latestTextDescriptorURL = url + "missing.txt";
		manager.latestTextURL = url + "missing";
		Frames(4);
		string log = TakeLog();
		Assert.Contains("Could not check for update: 404", log);
		Assert.Contains("Failed to download update: 404", log);
		// Both URLs now return 404; both failures are logged and English keeps the cached pack
		// text.
		Assert.Equal("Hello from the pack", manager.GetTextByID(1, true));
	}
}
