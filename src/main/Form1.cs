/*
 * Builds a tabbed folder viewer: a tree of favourite folders on the left, a combo box of
 * applications, and one list-view tab per favourite folder. Form1 only lays out the controls and,
 * on Load, hands them to Project, which owns the pages and the Apps list. Menu, Page and Project
 * talk through a MainProck delegate whose int code selects an action in Project.PrjProck: 1 run
 * the selection, 2 add a folder, 3 register an app, 4 run with a named app, 5 sync the tree to the
 * tab, 6 drop the selected page, 7 select a tab by name, 8 open files, 9 refresh, 10 open in
 * Explorer. Favourites persist in Folders.txt in Shift-JIS, and registered apps persist through
 * Apps.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
//ファイルをタブ表示する

namespace fileEx
{
	#region Form1

	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;

		private System.Windows.Forms.TreeView tv;
		private System.Windows.Forms.ComboBox appList;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Created in Form1_Load rather than in the constructor, so the controls already carry
		/// their designer settings when Project wires them up.
		/// </summary>
		private Project prj;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ImageList folderil;
		private System.Windows.Forms.Panel panel1;

		public Form1()
		{
			InitializeComponent();
		}

		// リソースの破棄
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		// デザインサポートに必要なメソッド - コード エディタで
		// このメソッドの内容を変更しないでください
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.appList = new System.Windows.Forms.ComboBox();
			this.tv = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.folderil = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Cursor = System.Windows.Forms.Cursors.Default;
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(164, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(804, 541);
			this.tabControl1.TabIndex = 0;
			// 
			// appList
			// 
			this.appList.Dock = System.Windows.Forms.DockStyle.Top;
			this.appList.Location = new System.Drawing.Point(0, 0);
			this.appList.Name = "appList";
			this.appList.Size = new System.Drawing.Size(160, 20);
			this.appList.TabIndex = 4;
			// 
			// tv
			// 
			this.tv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tv.Cursor = System.Windows.Forms.Cursors.Default;
			this.tv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tv.ImageIndex = -1;
			this.tv.Location = new System.Drawing.Point(0, 20);
			this.tv.Name = "tv";
			this.tv.SelectedImageIndex = -1;
			this.tv.ShowLines = false;
			this.tv.ShowPlusMinus = false;
			this.tv.Size = new System.Drawing.Size(160, 521);
			this.tv.TabIndex = 5;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(160, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 541);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// folderil
			// 
			this.folderil.ImageSize = new System.Drawing.Size(16, 16);
			this.folderil.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("folderil.ImageStream")));
			this.folderil.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tv);
			this.panel1.Controls.Add(this.appList);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(160, 541);
			this.panel1.TabIndex = 7;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(968, 541);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.ImeMode = System.Windows.Forms.ImeMode.Off;
			this.Name = "Form1";
			this.Text = "TabExproler";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// WinForms runs its UI thread in a single-threaded apartment; the file and folder dialogs
		/// that Menu opens depend on it.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			//これ以後に作って何かを作る場合はここに作る
			prj = new Project(tabControl1,tv,appList,folderil);
		}
	}
	#endregion

	#region Menu

	/// <summary>
	/// Menu の概要の説明です。
	/// </summary>
	public delegate void MainProck(int msg,object deta,string appName);

	/// <summary>
	/// Owns the favourites tree, its context menu and the list-view context menu, and it forwards
	/// every user action to Project as a MainProck code rather than handling it locally. The mark
	/// list holds the full favourite paths, while the tree shows only their last path component
	/// under a single root node.
	/// </summary>
	public class Menu
	{
		// プロパティ
		public MainProck menuProck;

		// メニュー
		private System.Windows.Forms.ContextMenu fcm;
		/// <summary>
		/// Shared by every Page tab through Project.Add; item2's submenu holds one entry per
		/// registered application.
		/// </summary>
		private System.Windows.Forms.ContextMenu cont;

		// ツリーのお気に入りのフォルダ
		private System.Windows.Forms.TreeView tv;
		// イメージリスト
		private System.Windows.Forms.ImageList image;

		// お気に入りの数
		public int MarkCount
		{
			get{ return mark.Count; }
		}
		// お気に入りの名前
		public string Name(int index)
		{
			return Path.GetFileName((string)mark[index]);
		}
		// パス
		public string MarkPath(int index)
		{
			return (string)mark[index];
		}

		// メニューに対する処理
		public System.Windows.Forms.ContextMenu Context
		{
			get{ return fcm; }
		}

		public System.Windows.Forms.ContextMenu ListContext
		{
			get{ return cont; }
		}
		
		// アプリチェック
		public bool AppChecked
		{
			get{ return item3.Checked; }
		}

		// リストビューのメニュー
		private System.Windows.Forms.MenuItem item1 =
			new System.Windows.Forms.MenuItem("選択されたファイルを実行する");

		private System.Windows.Forms.MenuItem item2 =
			new System.Windows.Forms.MenuItem("アプリケーションを指定して実行する");

		/// <summary>
		/// A check toggle read through AppChecked; when it is checked, code 1 opens files with
		/// their associated programs and ignores the combo box.
		/// </summary>
		private System.Windows.Forms.MenuItem item3 =
			new System.Windows.Forms.MenuItem("ダブルクリックでは元々の関連アプリを起動する");

		private System.Windows.Forms.MenuItem item4 =
			new System.Windows.Forms.MenuItem("最新の情報に更新する");

		private System.Windows.Forms.MenuItem item5 =
			new System.Windows.Forms.MenuItem("フォルダを開く");

		// お気に入りのパスリスト
		private ArrayList mark = new ArrayList();
		private string markName = "お気に入り";

		/// <summary>
		/// The order matters: the root node must exist before LoadFolder adds children under
		/// Nodes[0], and ViewContext needs app to fill item2's submenu.
		/// </summary>
		public Menu(TreeView _tv,MainProck mp,ImageList folIL,string[] app)
		{
			// デリゲートに登録
			menuProck += new MainProck(mp.Invoke);
			// 参照渡しを組み込む
			image = folIL;
			tv = _tv;
			tv.ImageList = image;
			// 各メニュー
			fcm = new ContextMenu();
			fcm.MenuItems.AddRange(new MenuItem[]{
 			new MenuItem("お気に入りフォルダの登録",
								 new System.EventHandler(this.menuItem1_Click)),
									new MenuItem("-"),
			new MenuItem("アプリケーションの登録",
									 new System.EventHandler(this.menuItem2_Click)),
									new MenuItem("-"),
			new MenuItem("フォルダの削除",
				new System.EventHandler(this.TVDelFolder)),
									new MenuItem("-"),
			new MenuItem("フォルダを開く",
				new System.EventHandler(this.item5_Click))
			});	

			// お気に入りフォルダのrootを設定する
			tv.Nodes.Add(new TreeNode(markName,0,0));
			tv.ContextMenu = fcm;

			// デリゲート
			tv.AfterSelect += new TreeViewEventHandler(tv_AfterSelect);
			// 起動時には登録済みのフォルダを読み込んでおく
			LoadFolder();
			// リストビューのメニュー
			ViewContext(app);
		}

		// リストビューのメニュー作成
		private void ViewContext(string[] app)
		{
			// The same MenuItem objects item1 to item5 are placed here, so their Click handlers
			// are attached once, just below.
			cont = new ContextMenu(
				new MenuItem[]{item1,item2,item3,
											  new MenuItem("-"),item4,item5});
			// アプリケーションの記述
			for(int i = 0;i < app.Length;i++)
			{
				item2.MenuItems.Add(new MenuItem(app[i],new System.EventHandler(this.item_Click)));
			}

			// イベント登録
			item1.Click += new System.EventHandler(this.item_Click);

			item3.Click += new System.EventHandler(this.item3_Click);

			item4.Click += new EventHandler(item4_Click);

			item5.Click += new System.EventHandler(item5_Click);
		}
		/// <summary>
		/// The sender's caption decides the action: item1's caption sends code 1, and any other
		/// caption is an app name from item2's submenu, sent with code 4 so that Project can look
		/// up its path.
		/// </summary>
		private void item_Click(object sender,System.EventArgs e)
		{
			// 起動時にtab制御ができないので以下面倒だがこうした
			// ちゃんとしたstring型を渡す
			if("選択されたファイルを実行する" == ((MenuItem)sender).Text)
			{
				menuProck.Invoke(1,null,null);
				return;
			}
			// それ以外はアプリ名を
			menuProck.Invoke(4,null,((MenuItem)sender).Text);
		}	
		/// <summary>
		/// Only flips the check mark; the state is read later through AppChecked.
		/// </summary>
		private void item3_Click(object sender,System.EventArgs e)
		{
			if(item3.Checked == true)
			{
				item3.Checked = false;
			}else
			{
				item3.Checked = true;
			}
		}
		private void item4_Click(object sender,System.EventArgs e)
		{
			menuProck.Invoke(9,null,null);
		}
		private void item5_Click(object sender,System.EventArgs e)
		{
			menuProck.Invoke(10,null,null);
		}

		public void AddMenuItem(string str)
		{
			item2.MenuItems.Add(new MenuItem(str,new System.EventHandler(this.item_Click)));
		}

		// 項目をクリック
		private void menuItem2_Click(object sender,System.EventArgs e)
		{
			// 指定したファイルを追加実行できるアプリケーションとして登録する
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = @"C:\";
			ofd.Filter = "EXEファイル(*.exe;*.exe)|*.exe|すべてのファイル(*.*)|*.*";
			
			// Code 3 carries the chosen full path; Project stores it and calls AddMenuItem to
			// extend item2's submenu.
			if(DialogResult.OK == ofd.ShowDialog())
			{
				menuProck.Invoke(3,ofd.FileName,null);
			}
		}

		/// <summary>
		/// Also runs when SelectedNode sets the node in code; the code 7 that follows then selects
		/// the tab whose text matches, which is the tab that started the change.
		/// </summary>
		private void tv_AfterSelect(Object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode nextNode = ((TreeView)sender).SelectedNode;
			if(nextNode != null)
			{
				menuProck.Invoke(7,nextNode.Text,null); 
			}
		}

		private void menuItem1_Click(object sender,System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			// フォルダ選択ダイアログの表示
			if(DialogResult.OK == fbd.ShowDialog())
			{
				// Project receives the path first and decides on its own, by tab text, whether to
				// open a tab; the check below guards only the tree and the saved list.
				menuProck.Invoke(2,fbd.SelectedPath,null); 	
				// 重複登録を防ぐための処置
				string folName = Path.GetFileName(fbd.SelectedPath);
				// Duplicates are judged by last path component, so after C:\x\docs, picking
				// D:\y\docs adds no node and saves nothing.
				foreach(TreeNode items in tv.Nodes[0].Nodes)
				{
					if(items.Text == folName)
					{
						return;
					}
				}
				AddTVItem(folName);
				mark.Add(fbd.SelectedPath);

				// ファイルに保存
				SaveFolders();

				// ルートノードを開く
				tv.ExpandAll();
			}
		}
		// 自由ノードデータの削除
		private void TVDelFolder(object sender,System.EventArgs e)
		{
			// ノードが選択されていないかrootが指定されていた場合おしまい
			if(tv.SelectedNode == null || tv.SelectedNode.Text == markName)
			{
				return;
			}
			TreeNode node = tv.SelectedNode;

			// Each mark entry whose last component equals the node text is removed, and each
			// removal saves the file and sends code 6, which Project applies to its currently
			// selected page.
			for(int i = 0;i < mark.Count;i++)
			{
				if(node.Text ==	Path.GetFileName((string)mark[i]))
				{
					// データを抹消してファイルに保存する
					mark.RemoveAt(i);
					SaveFolders();
					menuProck.Invoke(6,null,null);
				}
			}
			// ノードを削除
			node.Remove();
		}

		/// <summary>
		/// Uses image 2 of folderil for both the normal and the selected state; the root node uses
		/// image 0.
		/// </summary>
		public void AddTVItem(string nodeName)
		{
			tv.Nodes[0].Nodes.Add(new TreeNode(nodeName,2,2));
		}
		// 書き込み用の文字列セット
		public string SetUpData()
		{
			// Each path is followed by CRLF, so the file ends with a line break and LoadFolder's
			// ReadLine loop produces no empty trailing entry.
			string fols = "";

			for(int i = 0;i < mark.Count;i++)
			{
				fols += (string)mark[i] + "\r\n";
			}
			return fols;
		}
		// ファイル読み込み
		public void LoadFolder()
		{
			// Folders.txt is a relative path, so it resolves against the process's current
			// directory, not against the executable's folder as Apps.txt does.
			if(!File.Exists("Folders.txt"))
			{
				return;
			}
			// SaveFolders writes with the same Shift-JIS encoding, so Japanese folder names
			// survive the round trip; both sides must stay on the same encoding.
			using(StreamReader sr
					  = new StreamReader("Folders.txt",
										 Encoding.GetEncoding("SHIFT-JIS")))
			{
				while(sr.Peek() > -1)
				{
					string str = sr.ReadLine();
					tv.Nodes[0].Nodes.Add(
						new TreeNode(Path.GetFileName(str),2,2));
					mark.Add(str);
				}
			}
			tv.ExpandAll();
		}
		// ファイル書き込み
		public void SaveFolders()
		{
			// 書き込む文字列を取得する
			string fols = SetUpData();
			// 開くファイルのパス
			string saveDir = "Folders.txt";
			
			// ストリームを開く
			using(StreamWriter sw
				= new System.IO.StreamWriter(saveDir,false,Encoding.GetEncoding("SHIFT-JIS")))
			{
				// The writer was opened with append set to false, so the file is replaced by the
				// current mark list rather than added to.
				try
				{
					sw.Write(fols);
					sw.Close();
				}
				catch(Exception e)
				{
					MessageBox.Show(e.Message);
				}
			}
		}

		/// <summary>
		/// Matches exact node text among the root's children and selects the first hit, and Focus
		/// makes the highlight visible; code 5 calls this on every tab change.
		/// </summary>
		public void SelectedNode(string name)
		{
			for(int i = 0;i < tv.Nodes[0].Nodes.Count;i++)
			{
				if(tv.Nodes[0].Nodes[i].Text == name)
				{
					tv.Focus();
					tv.SelectedNode = tv.Nodes[0].Nodes[i];
					return;
				}
			}
		}
	}
	#endregion

	#region Page

	/// <summary>
	/// Page の概要の説明です。
	/// 各ブックマークリストの操作
	/// </summary>

	// ブックマーク
	public class BookMark
	{
		private string path = "";
		private string name = "";
		private string info = "";

		public BookMark(string path,string name,string info)
		{
			this.path = path;
			this.name = name;
			this.info = info;
		}
	}

	// タブページ 余計な情報を含めることにより
	// ListView同士の拡張性を強調可能
	public class Page
	{
		// ブックマークページ
		private TabPage me;
		// リストビュー
		private ListView view;
		// イメージリストのクラス
		private ICON icon;
		// ブックマークの情報クラス
		private BookMark bm;
		// ファイル情報
		private Dir dir;
		// ソートの制御クラス
		private ListViewItemComparer sorter;
		// プロック
		private MainProck prock;

		// ページ
		public TabPage PageObj
		{
			get{ return me; }
		}
		// ListView
		public ListView ListObj
		{
			get{ return view; }
		}
		// パス
		public string FolderPath
		{
			get{ return dir.DirPath; }
		}
		// コンテキストメニュー
		public System.Windows.Forms.ContextMenu Context
		{
			get{ return view.ContextMenu; }
			set{ view.ContextMenu = value; }
		}

		/// <summary>
		/// Construction order matters: dir must be filled before Initialize reads its rows, and the
		/// sorter is attached before the rows are added.
		/// </summary>
		public Page(string path,string name,string info,MainProck mp)
		{
			// ProjectのProck参照を登録
			prock += new MainProck(mp.Invoke);
			// ページ
			me = new TabPage(name);
			// イメージリストの作成
			icon = new ICON();
			// 表示用リストビューの作成
			view = new ListView();
			// ブックマーク情報
			bm = new BookMark(path,name,info);
			// ページのフォルダからファイル情報を視得
			dir = new Dir(path);
			// ソートを可能にする
			ListViewItemSort();
			// 初期化
			Initialize();
			// ページにリストビューを登録
			me.Controls.Add(view);
		}

		// 初期化
		public void Initialize()
		{
			// Each page has its own ICON cache; RetIconNumber adds an image the first time an
			// extension appears, so image indices are per page.
			view.LargeImageList = icon.Image;
			view.SmallImageList = icon.Image;
			view.Dock = DockStyle.Fill;
			view.View = View.Details;
			view.FullRowSelect = true;
			view.Sorting = SortOrder.Ascending;
			// カラム
			view.Columns.Add(new ColumnHeader());
			view.Columns[0].Text = "名前";
			view.Columns[0].Width = 800;
			view.Columns.Add(new ColumnHeader());
			view.Columns[1].Text = "拡張子";
			view.Columns[1].Width = 100;
			view.Columns.Add(new ColumnHeader());
			view.Columns[2].Text = "サイズ";
			view.Columns[2].Width = 100;
			view.Columns.Add(new ColumnHeader());
			view.Columns[3].Text = "更新日";
			view.Columns[3].Width = 100;
			// デリゲート
			view.ColumnClick +=
				new ColumnClickEventHandler(view_ColumnClick);
			view.DoubleClick += new System.EventHandler(this.view_DoubleClick);
			// リストビュー項目追加
			for(int i = 0;i < dir.Count;i++)
			{
				// Each row is the name from dir[i,1] plus sub-items from selectors 2, 3 and 4;
				// RunSTR later joins the name and the extension sub-item back together, e.g.
				// report and .pdf.
				view.Items.Add(dir[i,1],
					icon.RetIconNumber((string)dir.FileList[i]));
				view.Items[i].SubItems.Add(dir[i,2]);
				view.Items[i].SubItems.Add(dir[i,3]);
				view.Items[i].SubItems.Add(dir[i,4]);
			}
		}
		// ListItemのソートを可能にする
		public void ListViewItemSort()
		{
			// ListViewItemSorterを作成
			sorter = new ListViewItemComparer();
			// 各カラムのソート方法を設定
			sorter.ColumnModes = new ListViewItemComparer.ComparerMode[]
								{ ListViewItemComparer.ComparerMode.String,
								  ListViewItemComparer.ComparerMode.String,
								  ListViewItemComparer.ComparerMode.Integer,
								  ListViewItemComparer.ComparerMode.DateTime};
			// ListView1ListViewItemSorterに設定
			view.ListViewItemSorter = sorter;
		}
		// リストビューデータのリフレッシュ
		public void Refresh()
		{
			// Mono ではメニューを閉じた後に古いビューへマウスの通知が来るので破棄せずに外す
			me.Controls.Remove(view);
			// The new ListView needs its own sorter, and dir.Clear reloads the folder before
			// Initialize rebuilds the columns, handlers and rows.
			view = new ListView();
			ListViewItemSort();
			dir.Clear();
			Initialize();
			me.Controls.Add(view);
		}

		// ソート開始
		private void view_ColumnClick(
			object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// データのsorterを呼び出して選択されたカラム数と一致しているかチェックする
			sorter.Column = e.Column;
				
			// 並び替える
			view.Sort();
		}
		// 選択されたアイテムを実行
		private void view_DoubleClick(
			object sender, System.EventArgs e)
		{
			// Code 1 goes to Project, which reads the selection itself; case 1 does not use the
			// string passed here.
			prock.Invoke(1,RunSTR(),null);
		}
		// プログラムを起動するstringを返す
		public string RunSTR()
		{
			// Index 0 is read without a count check, so callers need at least one selected item;
			// Project's cases 1 and 4 check this first. Each path is quoted, so selecting a.txt
			// and b.txt in C:\d gives "C:\d\a.txt" "C:\d\b.txt".
			string item = "\"" + Path.Combine(dir.DirPath,view.SelectedItems[0].Text
						+ view.SelectedItems[0].SubItems[1].Text) + "\"";

			// 複数選ばれている可能性を考えて
			// デフォルトを初回に設定しておく
			for(int i = 1;i < view.SelectedItems.Count; i++)
			{
				item += " \"" + Path.Combine(dir.DirPath,view.SelectedItems[i].Text
							 + view.SelectedItems[i].SubItems[1].Text) + "\"";
			}
			return item;
		}
	}
	#endregion

	#region Project

	/// <summary>
	/// Project の概要の説明です。
	/// 操作制御を行う
	/// </summary>
	public class Project
	{
		// 処理用デリゲート
		private MainProck prock;

		// システム 対象アプリケーションファイル
		private Apps apps = new Apps();
		private ArrayList AppPath = new ArrayList();

		// 各クラスの参照
		private Menu m;
		// ページデータ
		private ArrayList pages = new ArrayList();

		// アプリケーションリストのコンボボックス
		private ComboBox	cb;

		// Menuに対するプロパティ
		private TabControl tc;

		// プロパティ
		public Page this[int index]
		{
			get{ return (Page)pages[index]; }
		}
		// ページの数
		public int Count
		{
			get{ return pages.Count; }
		}
		// 現在選択されているタブ
		private string selectedTab = "";
		private Page selectedPage = null;
		// 制御ファイル
		public Apps APPs
		{
			get{ return apps; }
		}
		// 選択されたタブの名前
		public string SelectedTab
		{
			get{ return selectedTab; }
		}

		// コンストラクタ
		public Project(TabControl t,TreeView tv,ComboBox _cb,ImageList folIL)
		{
			// コントロール
			tc = t;
			// プロック登録
			prock += new MainProck(PrjProck);
			
			// コンテキストメニューの作成
			// 前時点でお気に入りを登録しているのでお気に入りタブを作成
			m = new Menu(tv,prock,folIL,apps.APPs);
			// m must exist before the loop below, because its constructor loads the saved
			// favourites that MarkPath returns; each one becomes a tab through Add.
			cb = _cb;
			// お気に入り表示
			for(int i = 0;i < m.MarkCount;i++)
			{
				Add(m.MarkPath(i));
			}

			// タブページの右クリックコンテキスト作成
			tc.ContextMenu = m.Context;
			// タブの名前を複数行にできるように設定する
			tc.Multiline = true;

			// タブを選択したときの処理
			tc.SelectedIndexChanged += new System.EventHandler(this.tc_SelectedIndexChanged);

			// コンテキストメニューの表示を選択されたタブになるように設定
			if(pages.Count > 0)
			{
				// Called directly because the tabs were added before the handler was attached;
				// this sets selectedPage, which cases 1, 4, 6 and 9 use.
				tc_SelectedIndexChanged(tc,null);
			}

			// アプリケーションリストを作成
			for(int i = 0;i < apps.Count;i++)
			{
				// Empty lines in Apps.txt give empty names, which are kept out of the combo box
				// although Apps still counts them.
				if(apps[i] != "")
				{
					cb.Items.Add(apps[i]);
				}
			}
			// 起動時のコンボボックスの選択されるデータはアプリ
			if(cb.Items.Count > 0)
			{
				cb.SelectedIndex = 0;
			}
		}
		// タブページを新しく追加する
		public void Add(string path)
		{
			// パスからフォルダ名を取得
			string folName = Path.GetFileName(path);

			// ページにタブページを作成して追加する
			pages.Add(new Page(path,folName,"",prock));
			// The new page is always the last entry in pages and in the tab collection; case 7
			// relies on this by using a pages index as a tab index.
			tc.TabPages.Add(((Page)pages[pages.Count - 1]).PageObj);
			// コンテキストメニューを追加
			((Page)pages[pages.Count - 1]).PageObj.ContextMenu = m.ListContext;
		}

		// ファイル情報を 独自情報ファイルに追加する
		public string AddApp(string path)
		{
			// 追加
			apps.AddApp(path);

			// 現在登録したものの文字を返す
			return apps[apps.Count - 1];
		}

		// TabPage選択が変わった時のイベント
		private void tc_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// タブが無くなった場合は選択されたページも無い
			if(((TabControl)sender).SelectedTab == null)
			{
				// With no tab left, selectedPage becomes null, but selectedTab keeps the old name.
				selectedPage = null;
				return;
			}
			selectedTab = ((TabControl)sender).SelectedTab.Text;

			// 選択されたTabPageを探索して格納
			for(int i = 0;i < pages.Count;i++)
			{
				// Pages are found by tab text; if two tabs share a name, the loop keeps the last
				// match.
				if(((Page)pages[i]).PageObj.Text == selectedTab)
				{
					selectedPage = (Page)pages[i];
				}
			}
			PrjProck(5,selectedTab,null);

		}

		// 情報を格納したファイルを起動する
		public void RunApp(string program, string file)
		{
			// セットされたプロセスを作成してから起動する
			Process p = new Process();

			p.StartInfo.FileName = program;		// 実行するスクリプト(各関連付けしたプログラムを実行)
			// file is RunSTR's quoted, space-separated list, so the program receives every
			// selected file in a single launch.
			p.StartInfo.Arguments = file;	// 引数

			// Start returns once the process is launched; nothing waits for it to exit.
			p.Start();				// 非同期 
		}
		// 情報を格納したファイルを起動する
		private void RunApp(string file)
		{
			// 引用符で囲まれた各ファイルを1つずつ起動する
			foreach(string f in file.Split('"'))
			{
				// Splitting on quotes turns "C:\d\a.txt" "C:\d\b.txt" into an empty piece, the
				// first path, a space, the second path and an empty piece; blank pieces are
				// skipped, so each file starts separately through the shell.
				if(f.Trim() == "")
				{
					continue;
				}
				// セットされたプロセスを作成してから起動する
				Process p = new Process();

				p.StartInfo.FileName = f;		// 実行するスクリプト(各関連付けしたプログラムを実行)

				p.Start();				// 非同期 
			}
		}
		// 各プロック仕分け
		public void PrjProck(int msg,object deta,string appName)
		{
			// msg selects the action, while deta and appName carry data for a given code; any code
			// not listed does nothing.
			switch(msg)
			{
					// 実行する
				case 1:
					// ファイルが選択されていない場合は何もしない
					if(selectedPage.ListObj.SelectedItems.Count == 0)
					{
						break;
					}
					// アプリケーション指定無しで実行するチェックマークが有る場合
					if(m.AppChecked)
					{
						// With the check mark set, each selected file opens in its associated
						// program and the combo box is ignored.
						RunApp(selectedPage.RunSTR());
						break;
					}
					// アプリケーションを指定した状態で開く時にアプリケーションが無い場合
					if(apps.Count == 0)
					{
						// Otherwise the combo box text is mapped back to a full path by Apps' name
						// indexer; with no apps registered, case 1 stops here.
						break;
					}
					// 選択されたアプリケーション名から実行パスを探して現在選択され、起動するプログラムまでのパスをセットして起動する
					RunApp(apps[cb.Text],selectedPage.RunSTR());
					break;
					// 追加する
				case 2:
					// 名前が被っていた場合追加されないので判定する
					for(int i = 0;i < pages.Count;i++)
					{
						// Compared by last path component, which matches the tab text set in Add,
						// so a second folder named docs from another drive is refused.
						if(((Page)pages[i]).PageObj.Text == Path.GetFileName((string)deta))
						{
							MessageBox.Show("既に同名のフォルダが存在します");
							return;
						}
					}
					Add((string)deta);
					break;
					// アプリ追加
				case 3:
					AddApp((string)deta);
					// The combo box and item2's submenu show the name without extension, the same
					// key that Apps' string indexer maps back to the path.
					cb.Items.Add(Path.GetFileNameWithoutExtension((string)deta));

					// コンテキストメニューを作成する
					m.AddMenuItem(Path.GetFileNameWithoutExtension((string)deta));
					break;
					// アプリケーション指定の場合
				case 4:
					// ファイルが選択されていない場合は何もしない
					if(selectedPage.ListObj.SelectedItems.Count == 0)
					{
						break;
					}
					// appName is a caption from item2's submenu; Apps maps it to the full path of
					// the first registered app with that name.
					RunApp(apps[appName],selectedPage.RunSTR());
					break;
					// 現在選択されているタブの名前をツリーに表示する
				case 5:
					m.SelectedNode((string)deta);
					break;
					// 選択されているノードを削除する
				case 6:
					// Selecting the page first makes tc.SelectedTab the one to dispose, and
					// disposing the TabPage takes it out of the tab control.
					tc.SelectedTab = selectedPage.PageObj;
					pages.Remove(selectedPage);
					tc.SelectedTab.Dispose();
					// Mono は先頭のタブを削除しても選択の変更を通知しないので選び直す
					tc_SelectedIndexChanged(tc,null);
					break;
					// システム外からタグを選択する
				case 7:
					for(int i = 0;i < pages.Count;i++)
					{
						if(((Page)pages[i]).PageObj.Text == (string)deta)
						{
							// A pages index doubles as the tab index, because Add appends to both
							// lists together and case 6 removes from both.
							tc.SelectedIndex = i;
						}
					}
					break;
					// 関連付けされているプロセスからファイルを開く
				case 8:
					// 現在選択されてるファイルを実行する
					RunApp((string)deta);
					break;
					// 表示を更新する処理
				case 9:
					// Rebuilds only the visible page; the other tabs keep their old listing until
					// they are refreshed.
					selectedPage.Refresh();
					break;
					// 新しくWINDOWSエクスプローラにて該当するフォルダを開く
				case 10:
					// ページが無い場合は開かない
					if(selectedPage == null)
					{
						break;
					}
					// The folder path is passed as the argument, so Explorer opens that folder in
					// a new window.
					Process.Start("explorer.exe",selectedPage.FolderPath);
					break;
			}
		}
	}
	#endregion

	#region 特殊機能
	/// <summary>
	/// ICON の概要の説明です。
	/// ICONイメージ関連処理
	/// </summary>
	#region ICON
	// アイコンの取得
	class ICON
	{

		// プロパティ
		private ImageList il;
		public ImageList Image
		{
			get{ return il; }
		}
		/// <summary>
		/// Extensions in the order their icons were added, so an extension's index here equals its
		/// image index in il.
		/// </summary>
		private ArrayList name = new ArrayList();
		// アイコンの取得apiの定義
		[DllImport("shell32.dll")]
		public static extern IntPtr ExtractAssociatedIcon(IntPtr hInst,
			string lpIconPath,ref int lpiIcon);

		/* --------------- メソッド ------------------- */
		// コンストラクタ参照渡しのケース
		public ICON(ImageList il)
		{
			this.il = il;
		}
		public ICON()
		{
			il = new ImageList();
		}

		// イメージリストに同じファイルが格納されているかチェック
		// 同じものが有ったらその番号を、無ければ-1を返す
		public Int32 Name(string ex)
		{
			// Exact, case-sensitive match, so .TXT and .txt get separate images.
			for(Int32 i = 0;i < name.Count;i++)
			{
				if((string)name[i] == ex) 
				{
					return i; 
				}
			}
			return -1;
		}

		// 指定したペインの対応する拡張子からアイコンを取得してイメージリストに登録する
		public int RetIconNumber(string FileName)
		{
			// 拡張子
			string ex = Path.GetExtension(FileName);

			// 新しい拡張子の場合
			if(this.Name(ex) == -1)
			{
				// APIで指定したファイルに関連付けされているアイコンの取得
				IntPtr hInst = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]);
				// The API takes the icon index by reference, so a local variable is needed even
				// though only the returned handle is used.
				int icnNullNum = 0;
				IntPtr hIcon = ExtractAssociatedIcon(hInst,FileName,ref icnNullNum);
				// The icon of the first file seen with an extension stands for every later file
				// with that extension; for example, all .exe files share the first exe's icon.
				Icon ic = Icon.FromHandle(hIcon);

				// イメージリストに追加して
				il.Images.Add(ic);
				// リストに拡張子を登録する
				name.Add(ex);
			}
			// イメージリスト番号を返す
			return this.Name(ex);
		}
	}
	#endregion

	#region ListViewItemComparer
	// ソートデータ
	public class ListViewItemComparer : System.Collections.IComparer
	{
		// カラム数
		private int _column;
		// ソートの順序
		private SortOrder _order;
		// 比較の型
		private ComparerMode _mode;

		// カラム数ごとの比較の型
		private ComparerMode[] _columnModes;


		/// <summary>
		/// 比較方法を決める列.
		/// 列番号はゼロから始まる.
		/// 同じ列番号を指定すると, _orderが切り替わる
		/// 注)列ヘッダをクリックして並び替える場合は, ColumnClickイベントで
		/// 　設定しないと, _orderが切り替わらないので注意
		/// </summary>
		public int Column
		{
			get { return _column; }
			set
			{
				// Clicking the same column twice flips Ascending to Descending and back, and None
				// stays None; moving to a new column keeps the current order.
				if (this._column == value)
				{ //　前回と同じ列番号の場合はソート順を入れ替える
					if (this.Order == SortOrder.Ascending)
					{ // 昇順なら降順に
						this.Order = SortOrder.Descending;
					}
					else if (this.Order == SortOrder.Descending)
					{ // 降順なら昇順に
						this.Order = SortOrder.Ascending;
					}

				}
				this._column = value;
			}
		}

		/// <summary>
		/// ソート順を決める.
		/// 列番号ではなく, 昇順, 降順を指定する
		/// </summary>
		public SortOrder Order
		{
			get { return _order; }
			set { this._order = value; }
		}

		/// <summary>
		/// 比較の型を決める
		/// </summary>
		public ComparerMode Mode
		{
			get { return _mode; }
			set { this._mode = value; }
		}

		/// <summary>
		/// 列ごとの比較の型を決める
		/// </summary>
		public ComparerMode[] ColumnModes
		{
			set { _columnModes = value; }
		}

		/// <summary>
		/// 比較の型
		/// </summary>
		public enum ComparerMode
		{
			String,
			Integer,
			DateTime
		}


		/// <summary>
		/// 列番号, ソート順, 比較の型,を指定してコンストラクタ
		/// </summary>
		/// <param name="col">列番号</param>
		/// <param name="ord">ソート順</param>
		/// <param name="cmod">比較の型</param>
		public ListViewItemComparer(int col, SortOrder ord, ComparerMode cmod)
		{
			//パラメータをセット
			this._column = col;
			this._order = ord;
			this._mode = cmod;
		}

		/// <summary>
		/// ソートの初期化
		/// </summary>
		public ListViewItemComparer()
		{
			//デフォルトの指定
			this._column = 0;
			this._order = System.Windows.Forms.SortOrder.Ascending;
			this._mode = ComparerMode.String;
		}

		/// <summary>
		/// ソート時に値の大小関係を比較するメソッド
		/// x, yについてxが小さい場合, 戻り値に負の数
		/// x, yについてxが大きい場合, 戻り値に正の数
		/// 等しい場合0が戻る
		/// （IComparerメソッドのオーバーライド）
		/// </summary>
		/// <param name="x">比較の対象</param>
		/// <param name="y">比較の対象</param>
		/// <returns>比較した結果の値</returns>
		public int Compare(Object x, Object y)
		{
			// 値を大小比較し, 比較結果を返す
			int retValue = 0;

			//比較対象を明示的に型変換
			ListViewItem item1 = (ListViewItem)x;
			ListViewItem item2 = (ListViewItem)y;

			// カラムの比較の型を優先する
			if (_columnModes != null && _columnModes.Length > this._column)
			{
				// The per-column mode overrides Mode and is written back into _mode, so after
				// sorting column 2, Mode reads Integer.
				this._mode = _columnModes[this._column];
			}

			switch (this._mode)
			{
				case ComparerMode.String:
					retValue = String.Compare(
						item1.SubItems[this._column].Text,
						item2.SubItems[this._column].Text);
					break;
				case ComparerMode.Integer:
					// Size sub-items are plain byte counts from Dir; 2048 against 512 gives 1536,
					// a positive value, so 2048 sorts after 512.
					retValue = int.Parse(item1.SubItems[this._column].Text)
							   - int.Parse(item2.SubItems[this._column].Text);
					break;
				case ComparerMode.DateTime:
					// Parses the text that DateTime.ToString produced in Dir; both use the current
					// culture.
					retValue = DateTime.Compare(
						DateTime.Parse(item1.SubItems[this._column].Text),
						DateTime.Parse(item2.SubItems[this._column].Text));
					break;
			}

			//降順の場合, 比較結果を逆転する
			if (this._order == SortOrder.Descending)
			{
				// Negating turns ascending into descending, so 1536 becomes -1536.
				retValue = (-1) * retValue;
			}
			else if (this._order == SortOrder.None)
			{
				// With None, every pair compares as equal, which leaves the order to the sort
				// itself.
				retValue = 0;
			}

			return retValue;
		}
	}
	#endregion
	#endregion
}
