/*
 * Wraps System.IO for walking the file system: find the drive roots that exist, list a folder's
 * subfolders and files, filter paths by extension, reduce them to their last name segment, or step
 * up to a parent.
 */
using UnityEngine;
using System.IO;

public static class FileStuff
{
	public static string[] FindRoots()
	{
		string[] driveLetters = new string[]{"A:\\","B:\\","C:\\","D:\\","E:\\","F:\\","G:\\","H:\\","I:\\","J:\\",
			"K:\\","L:\\","M:\\","N:\\","O:\\","P:\\","Q:\\","R:\\","S:\\","T:\\","U:\\","V:\\","W:\\","X:\\",
			"Y:\\","Z:\\"};
		
		// Two passes: the first counts the existing roots so the result array is sized exactly,
		// and the second copies them in A to Z order.
		bool[] drives = new bool[26];
		int driveNumber = 0;
		for(int i = 0; i < driveLetters.Length; i++)
		{
			drives[i] = false;
			if(Directory.Exists(driveLetters[i]))
			{
				drives[i] = true;
				driveNumber += 1;
			}
		}
		string[] finalDrives = new string[driveNumber];
		int finalDriveIndex = 0;
		for(int i = 0; i < driveLetters.Length; i++)
		{
			
			if(drives[i])
			{
				finalDrives[finalDriveIndex] = driveLetters[i];
				finalDriveIndex += 1;
			}
		}
		
		
		return finalDrives;
	}
	public static string[] GetDirectories(string thePath)
	{
		return Directory.GetDirectories(thePath);
	}
	public static string[] GetFiles(string thePath)
	{
		return Directory.GetFiles(thePath);
	}
	public static string[] shortenPaths(string[] thePaths)
	{
		string[] newPaths = new string[thePaths.Length];
		for(int i = 0; i < newPaths.Length; i++)
		{
			// Splits on '/' and tries '\' only when no '/' is present, so "C:\a\b.txt" gives
			// "b.txt".
			string[] temp = thePaths[i].Split("/".ToCharArray());
			if(temp.Length == 1) temp = thePaths[i].Split("\\".ToCharArray());
			newPaths[i] = temp[temp.Length-1];
		}
		return newPaths;
	}
	public static string[] CullByExtension(string[] thePaths, string[] extensions)
	{
		bool[] cutOut = new bool[thePaths.Length];
		int cutCount = 0;
		for(int i = 0; i < thePaths.Length; i++)
		{
			// Compares the text after the last '.', case-sensitively and without the dot, so
			// "x.tar.gz" is kept for "gz" but not for ".gz".
			string[] temp = thePaths[i].Split(".".ToCharArray());
			cutOut[i] = true;
			for(int j = 0; j < extensions.Length; j++)
			{
				if(temp[temp.Length-1] == extensions[j]) 
				{
					cutOut[i] = false;
					cutCount++;
				}
			}
		}
		string[] newPaths = new string[cutCount];
		int thisEntry = 0;
		for(int i = 0; i < thePaths.Length; i++)
		{
			if(!cutOut[i])
			{
				newPaths[thisEntry] = thePaths[i];
				thisEntry++;
			}
		}
		return newPaths;
	}
	public static string GetParentDirectory(string thePath)
	{
		// A root such as "C:\" has no Parent, so thePath must lie below a root.
		return new DirectoryInfo(thePath).Parent.FullName;
	}
	public static string ReplaceAllSlashes(string path, string replacement)
	{
		string temp = string.Empty;
		for(int i = 0; i < path.Length; i++)
		{
			// Each '\' or '/' becomes replacement, so "a/b\c" with "_" gives "a_b_c".
			if(path.Substring(i,1) != "\\" && path.Substring(i,1) != "/")
			{
				temp += path.Substring(i,1);
			}
			else
			{
				temp += replacement;
			}
		}
		return temp;
	}
}
