/*
 * Keeps a list of application paths, one per line, in Apps.txt beside the running assembly. The
 * constructor loads that file, and AddApp appends a path and rewrites the whole file through
 * SaveApps. Callers see each application by its file name without extension, and the string
 * indexer maps such a name back to its stored full path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

namespace fileEx
{
	/// <summary>
	/// Apps の概要の説明です。
	/// </summary>

	public class Apps
	{
		/// <summary>
		/// Full paths in file order; index i here is index i in APPs and in the int indexer.
		/// </summary>
		private ArrayList appPath = new ArrayList();

		// プロパティ
		// アプリ名一覧
		public string[] APPs	
		{
			get
			{
				string[] APPs = new string[appPath.Count];
				for(int i = 0;i < appPath.Count;i++)
				{
					APPs[i] = Path.GetFileNameWithoutExtension((string)appPath[i]);
				}
				return APPs;
			}
		}
		// アプリ数
		public int Count
		{
			get{ return appPath.Count; }
		}
		// 0からの順序数で指定した場合
		public string this[int index]
		{
			get{ return Path.GetFileNameWithoutExtension((string)appPath[index]); }
		}
		// 名前で指定の場合
		public string this[string name]
		{
			get
			{
				for(int i = 0;i < appPath.Count;i++)
				{
					// Linear search that returns the first match, so with C:\a\tool.exe and
					// D:\b\tool.exe both stored, asking for "tool" yields C:\a\tool.exe; no match
					// gives null.
					if(name == Path.GetFileNameWithoutExtension((string)appPath[i]))
					{
						return (string)appPath[i];
					}
				}
				return null;
			}
		}
		public Apps()
		{
			LoadApp();
		}
		public void AddApp(string path)
		{
			appPath.Add(path);
			SaveApps();
		}
		
		// アプリファイルを読み込む
		public void LoadApp()
		{
			// 保存先と同じ実行ファイルのフォルダから読む
			FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
			// OpenOrCreate turns a missing Apps.txt into an empty file, so the first run loads
			// nothing instead of throwing.
			using(FileStream fs = new FileStream(Path.Combine(fi.DirectoryName,"Apps.txt"),FileMode.OpenOrCreate))
			{
				// 読み込む
				StreamReader sr = new StreamReader(fs);

				// Peek gives -1 at end of stream; every line, including an empty one, becomes an
				// entry.
				while(sr.Peek() > -1)
				{
					appPath.Add(sr.ReadLine());
				}
			}
		}

		// アプリファイルの書き込み
		public void SaveApps()
		{
			FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
			string saveDir = Path.Combine(fi.DirectoryName,"Apps.txt");
			
			// ストリームを開く
			using(FileStream fs
					  = new FileStream(saveDir,FileMode.OpenOrCreate))
			{
				try
				{
					// 書き込む
					StreamWriter sw = new StreamWriter(fs);
					for(int i = 0;i < appPath.Count;i++)
					{
						sw.WriteLine((string)appPath[i]);
					}
					sw.Close();
					fs.Close();
				}
				catch(Exception e)
				{
					MessageBox.Show(e.Message);
				}
			}
		}
	}
}
