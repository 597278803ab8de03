/*
 * Dir lists the files directly inside one folder and serves text about each one for display. The
 * constructor and Clear fill two parallel lists from Directory.GetFiles: full paths and names
 * without extension. The two-key indexer returns, for a row, the name (1), the extension (2), the
 * size in bytes (3) or the creation time (4), and null for any other selector.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace fileEx
{
	/// <summary>
	/// File の概要の説明です。
	/// ファイルに対する操作
	/// プロパティ等
	/// </summary>

	/* ---------------- Directory class ------------------- */
	// フォルダ内のファイル取得
	public class Dir
	{
		// プロパティ
		private string path;
		// 対象フォルダ
		public string DirPath
		{
			get{ return path; }
		}
		// ファイルのフルパスリストを返す
		private ArrayList fileList = new ArrayList();
		public ArrayList FileList
		{
			get{ return fileList; }
		}

		// 検索時に使用するファイルネームのリスト
		private ArrayList nameList = new ArrayList();

		// メソッド
		// インデックス、引数1:ファイル名、2:拡張子
		// 3:ファイルサイズ 4:作成日時を返す
		public string this[int index,int msg]
		{
			get
			{
				switch(msg)
				{
					// ファイルネームのみ
					case 1: return (string)nameList[index];
					// 拡張子のみ
					case 2: return Path.GetExtension((string)fileList[index]);
					// ファイルサイズ
					case 3: return GetFileSize((string)fileList[index]);
					// 作成日時
					case 4: return GetCreationtime((string)fileList[index]);
					// デフォルトは常にnull
					default:return null;
				}
			}
		}
		// ファイル数を返す
		public int Count
		{
			get{ return fileList.Count; }
		}

		/* ----------------- メソッド ---------------- */
		public Dir(string path)
		{
			this.path = path;
			// The pattern *.* with no search option scans only the top folder; subfolders are not
			// listed.
			this.GetAllFiles(this.path, "*.*");
		}
		public void Clear()
		{
			this.nameList = new ArrayList();
			this.fileList = new ArrayList();
			GetAllFiles(path,"*.*");
		}
		// ファイル検索
		private void GetAllFiles(string folder, string serchPattern)
		{
			try
			{
				fileList.AddRange(Directory.GetFiles(folder, serchPattern));
				// The loop walks the whole fileList, so nameList stays row-aligned only because
				// both lists are empty before each call, which the constructor and Clear ensure.
				for(int i = 0;i < fileList.Count;i++)
				{
					nameList.Add(Path.GetFileNameWithoutExtension((string)fileList[i]));
				}
			}
			catch(Exception e)
			{
				// A missing or unreadable folder is reported in a message box, and the lists stay
				// empty, so Count is zero.
				MessageBox.Show(e.Message);
			}
		}

		// ファイル取得
		// ファイルのサイズ
		public string GetFileSize(string filePath)
		{
			FileInfo fi = new FileInfo(filePath);
			return fi.Length.ToString();
		}
		// 作成日
		public string GetCreationtime(string filePath)
		{
			return File.GetCreationTime(filePath).ToString();
		}
	}
}
