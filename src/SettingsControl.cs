/*
 * Keeps the user's settings in fields, first set to defaults in code, then overwritten in Awake by
 * the values saved in PlayerPrefs. Each value is read with its current default as the fallback, so
 * a key that was never saved keeps its default. SaveSettings writes every field except lit and
 * isPro and then flushes PlayerPrefs. SetToDefaults changes only the fields in memory, so nothing
 * is stored until SaveSettings runs.
 */
using UnityEngine;

/// <summary>
/// The program's settings, one on "_Settings" in each scene. Awake loads the saved settings over
/// the defaults, so the dialogs' Start already sees them.
/// </summary>
public class SettingsControl : MonoBehaviour {
	
	public string lastLoadedDirectory;
	public string editorPath;
	public string snapshotPath;
	public int snapshotResolution;
	public Color snapshotBG;
	public bool occlude;
	public bool cullBackfaces;
	public bool drawMargins;
	public bool lit;
	// The pro edition's check: neither saved nor loaded.
	public bool isPro = false;
	
	void Awake () {
		SetToDefaults();
		lastLoadedDirectory = PlayerPrefs.GetString("lastLoadedDirectory", lastLoadedDirectory);
		editorPath = PlayerPrefs.GetString("editorPath", editorPath);
		snapshotPath = PlayerPrefs.GetString("snapshotPath", snapshotPath);
		snapshotResolution = PlayerPrefs.GetInt("snapshotResolution", snapshotResolution);
		// Only red, green and blue are stored, so alpha keeps the default's 1.
		snapshotBG.r = PlayerPrefs.GetFloat("snapshotBG.r", snapshotBG.r);
		snapshotBG.g = PlayerPrefs.GetFloat("snapshotBG.g", snapshotBG.g);
		snapshotBG.b = PlayerPrefs.GetFloat("snapshotBG.b", snapshotBG.b);
		// Booleans are stored as 1 or 0, and any other stored number reads as false.
		occlude = PlayerPrefs.GetInt("occlude", occlude ? 1 : 0) == 1;
		cullBackfaces = PlayerPrefs.GetInt("cullBackfaces", cullBackfaces ? 1 : 0) == 1;
		drawMargins = PlayerPrefs.GetInt("drawMargins", drawMargins ? 1 : 0) == 1;
	}
	
	public void SaveSettings () {
		PlayerPrefs.SetString("lastLoadedDirectory", lastLoadedDirectory);
		PlayerPrefs.SetString("editorPath", editorPath);
		PlayerPrefs.SetString("snapshotPath", snapshotPath);
		PlayerPrefs.SetInt("snapshotResolution", snapshotResolution);
		PlayerPrefs.SetFloat("snapshotBG.r", snapshotBG.r);
		PlayerPrefs.SetFloat("snapshotBG.g", snapshotBG.g);
		PlayerPrefs.SetFloat("snapshotBG.b", snapshotBG.b);
		PlayerPrefs.SetInt("occlude", occlude ? 1 : 0);
		PlayerPrefs.SetInt("cullBackfaces", cullBackfaces ? 1 : 0);
		PlayerPrefs.SetInt("drawMargins", drawMargins ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	public void SetToDefaults () {
		lastLoadedDirectory = FileStuff.GetParentDirectory(Application.dataPath);
		editorPath = string.Empty;
		snapshotPath = FileStuff.GetParentDirectory(Application.dataPath);
		snapshotResolution = 512;
		snapshotBG = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		occlude = true;
		cullBackfaces = true;
		drawMargins = true;
		// lit is neither saved nor loaded, so it is false after every Awake.
		lit = false;
	}
}
