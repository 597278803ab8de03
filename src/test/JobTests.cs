/*
 * Drives the Windows Forms favourites-folder program end to end: each test builds folders in a
 * fresh temporary working directory, writes Folders.txt there and shows Form1. It then acts
 * through the form's private fields and context menus, or through Project.PrjProck. Modal dialogs
 * are answered by PressingOK's timer, and launched programs are observed through shell scripts
 * that leave files behind or through redirected standard output. Dispose restores the working
 * directory and removes the temporary tree and the Apps.txt written beside the program.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Xunit;

// 作業フォルダとフォームを使うので順番に動かす
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fileEx.Tests
{
	public class JobTests : IDisposable
	{
		/// <summary>
		/// Unique per test instance, so leftovers from an aborted run never collide with the next
		/// one.
		/// </summary>
		private string work = Path.Combine(Path.GetTempPath(), "fileEx-" + Guid.NewGuid().ToString("N"));
		private string oldDir = Directory.GetCurrentDirectory();
		/// <summary>
		/// Folder of the program's assembly, where application registration keeps Apps.txt.
		/// </summary>
		private string exeDir = Path.GetDirectoryName(typeof(Project).Assembly.Location);
		private Form1 form;
		/// <summary>
		/// Folders.txt is written and compared byte for byte in this encoding, so the Japanese
		/// folder name in the add test must round-trip exactly.
		/// </summary>
		private static Encoding ShiftJis = Encoding.GetEncoding("SHIFT-JIS");

		public JobTests()
		{
			Directory.CreateDirectory(work);
			// Folders.txt is opened by relative path, so the form reads and writes it inside the
			// temporary folder.
			Directory.SetCurrentDirectory(work);
		}

		public void Dispose()
		{
			if(form != null)
			{
				form.Dispose();
			}
			Directory.SetCurrentDirectory(oldDir);
			Directory.Delete(work, true);
			// Deleted here because it lives beside the program, outside the temporary tree, and
			// would otherwise leak registrations into later tests.
			File.Delete(Path.Combine(exeDir, "Apps.txt"));
		}

		// 作業フォルダの下にフォルダを作り、各ファイルにはその名前を書く
		private string Folder(string name, params string[] files)
		{
			string dir = Path.Combine(work, name);
			Directory.CreateDirectory(dir);
			foreach(string file in files)
			{
				// Each file's content is its own name, so its size equals the name length; for
				// example, memo.txt is 8 bytes.
				File.WriteAllText(Path.Combine(dir, file), file);
			}
			return dir;
		}

		// Folders.txt を書いて Form1 を表示する
		private Project Start(params string[] folders)
		{
			// With no folders no file is written, which is how the first-start test simulates a
			// missing Folders.txt.
			if(folders.Length > 0)
			{
				// Every line, the last included, ends in CRLF; the add test expects the form to
				// save in the same shape.
				File.WriteAllText("Folders.txt", string.Join("\r\n", folders) + "\r\n", ShiftJis);
			}
			form = new Form1();
			form.Show();
			// Lets pending messages run so the form's load and layout work finish before its
			// private state is read.
			Application.DoEvents();
			return Field<Project>("prj");
		}

		private T Field<T>(string name)
		{
			// Reads a private instance field by reflection; a wrong name makes GetField return
			// null and the call throws.
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private TabControl Tabs { get { return Field<TabControl>("tabControl1"); } }
		private TreeView Tree { get { return Field<TreeView>("tv"); } }

		private string[] TabNames()
		{
			return Tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
		}

		private string[] NodeNames()
		{
			return Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		// 開いたダイアログの OK を押しながら act を実行し、押した数を返す
		// フォルダの選択ではホーム(Personal)を選んでから押す
		private int PressingOK(Action act)
		{
			int pressed = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				// Snapshotted with ToArray because clicking OK closes the dialog and changes
				// OpenForms during the loop.
				foreach(Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
				{
					foreach(TreeView folders in All<TreeView>(dialog))
					{
						folders.SelectedNode = folders.Nodes[0].Nodes[0];
					}
					// Every foreign form counts as one press, whether it is a folder picker or a
					// message box.
					pressed++;
					All<Button>(dialog).First(b => b.Text == "OK").PerformClick();
				}
			};
			// A Windows Forms timer only ticks while messages are pumped, so the clicks happen
			// inside the modal loop of whatever dialog act opens; if act opens none, the count
			// stays 0.
			timer.Start();
			act();
			timer.Dispose();
			return pressed;
		}

		// 受け取った引数を1行ずつ書き出すスクリプトを msg 3 で登録し、書き出し先を返す
		private string RegisterRecorder(Project prj)
		{
			string script = Path.Combine(work, "recorder.sh");
			string output = Path.Combine(work, "args.txt");
			// Writes to a .tmp file and renames it, so WaitLines, which waits only for the file to
			// exist, never reads a half-written argument list.
			File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + output + ".tmp && mv " + output + ".tmp " + output + "\n");
			Process.Start("chmod", "+x " + script).WaitForExit();
			// Code 3 registers the script as an application; it becomes entry 0 of the combo box
			// and of the submenu.
			prj.PrjProck(3, script, null);
			return output;
		}

		// 起動したプロセスを待つ(10秒まで)
		private static void WaitFor(Func<bool> done)
		{
			// At most 100 polls of 100 ms. On timeout it returns silently and the following
			// assertion reports the failure.
			for(int i = 0;i < 100 && !done();i++)
			{
				Thread.Sleep(100);
			}
		}

		private static string[] WaitLines(string file)
		{
			WaitFor(() => File.Exists(file));
			return File.ReadAllLines(file);
		}

		[DllImport("libc")]
		private static extern int open(string path, int flags, int mode);
		[DllImport("libc")]
		private static extern int dup(int fd);
		[DllImport("libc")]
		private static extern int dup2(int fd, int fd2);
		[DllImport("libc")]
		private static extern int close(int fd);

		// act が起動したプロセスの標準出力を、until が現れるまでファイルに受ける
		private string ChildOutput(Action act, string until)
		{
			string file = Path.Combine(work, "stdout.txt");
			// Keeps a copy of descriptor 1 so the real standard output can be put back afterwards.
			int saved = dup(1);
			int fd = open(file, 0x241, 420);
			// Child processes inherit descriptor 1, so anything they print lands in the file; the
			// original descriptor is closed because descriptor 1 now holds the file.
			dup2(fd, 1);
			close(fd);
			try
			{
				act();
				WaitFor(() => File.ReadAllText(file).Contains(until));
			}
			finally
			{
				// Restored in finally so a throwing act does not leave the test runner's own
				// output redirected.
				dup2(saved, 1);
				close(saved);
			}
			return File.ReadAllText(file);
		}

		private static string[] Texts(ListView view)
		{
			return view.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		private static T[] All<T>(Control parent)
		{
			// Depth-first over the whole control tree: direct children of type T come first, then
			// matches found under every child.
			return parent.Controls.OfType<T>().Concat(parent.Controls.Cast<Control>().SelectMany(All<T>)).ToArray();
		}

		[Fact]
		public void StartShowsATabAndANodeForEachFavourite()
		{
			Project prj = Start(Folder("docs", "a.txt", "b.md"), Folder("music", "c.mp3"));

			Assert.Equal(new[] { "docs", "music" }, TabNames());
			Assert.Equal(new[] { "docs", "music" }, NodeNames());
			// Sorted because listing order follows the directory enumeration; extensions are
			// stripped from the displayed names.
			Assert.Equal(new[] { "a", "b" }, Texts(prj[0].ListObj).OrderBy(t => t));
			Assert.Equal(new[] { "c" }, Texts(prj[1].ListObj));
		}

		[Fact]
		public void FirstStartWithoutFoldersTxtShowsOnlyTheRoot()
		{
			Start();

			Assert.NotNull(Tabs.ContextMenu);
			Assert.Empty(TabNames());
			Assert.Equal("お気に入り", Tree.Nodes[0].Text);
			Assert.Empty(NodeNames());

			// ページが無ければフォルダを開くメニューは何もしない
			Tabs.ContextMenu.MenuItems[6].PerformClick();
		}

		[Fact]
		public void MissingFavouriteFolderIsReportedAndItsTabStaysEmpty()
		{
			string docs = Folder("docs", "a.txt");

			// Exactly one dialog appears, the report about the missing folder, yet its tab is
			// still created in file order.
			Assert.Equal(1, PressingOK(() => Start(Path.Combine(work, "gone"), docs)));
			Assert.Equal(new[] { "gone", "docs" }, TabNames());
			Assert.Empty(Field<Project>("prj")[0].ListObj.Items);
		}

		[Fact]
		public void TabListsNameExtensionSizeAndCreationDateOfEachFile()
		{
			string docs = Folder("docs", "memo.txt");
			Project prj = Start(docs);

			// Subitems are name, extension, size in bytes and creation time formatted with the
			// current culture.
			Assert.Equal(new[] { "memo", ".txt", "8", File.GetCreationTime(Path.Combine(docs, "memo.txt")).ToString() },
				prj[0].ListObj.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
		}

		[Fact]
		public void AddFavouriteFolderSavesFoldersAndRefusesTheSameName()
		{
			string photos = Folder("写真", "p.jpg");
			string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			Start(photos);

			MenuItem add = Tabs.ContextMenu.MenuItems[0];
			// One press: the folder picker, on which the home folder is chosen.
			Assert.Equal(1, PressingOK(add.PerformClick));
			Assert.Equal(new[] { "写真", Path.GetFileName(home) }, TabNames());
			Assert.Equal(new[] { "写真", Path.GetFileName(home) }, NodeNames());
			Assert.Equal(ShiftJis.GetBytes(photos + "\r\n" + home + "\r\n"), File.ReadAllBytes("Folders.txt"));
			// A separately built Menu must report the saved names too, not only the running form.
			Menu next = new Menu(new TreeView(), delegate { }, new ImageList(), new string[0]);
			Assert.Equal(new[] { "写真", Path.GetFileName(home) }, new[] { next.Name(0), next.Name(1) });

			// 同じ名前のフォルダはメッセージを出して追加しない
			Assert.Equal(2, PressingOK(add.PerformClick));
			Assert.Equal(2, Tabs.TabCount);
		}

		[Fact]
		public void RemoveFavouriteDropsItsNodeTabAndLineButNeverTheRoot()
		{
			string music = Folder("music.old"), docs = Folder("docs");
			Project prj = Start(music, docs);
			MenuItem remove = Tabs.ContextMenu.MenuItems[4];

			// The root node is selected first to show that removal leaves it in place.
			Tree.SelectedNode = Tree.Nodes[0];
			remove.PerformClick();
			Assert.Equal("お気に入り", Tree.Nodes[0].Text);
			Assert.Equal(2, Tabs.TabCount);

			// 名前に点のあるフォルダも同じ名前で消える
			Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
			remove.PerformClick();
			Assert.Equal(new[] { "docs" }, NodeNames());
			Assert.Equal(new[] { "docs" }, TabNames());
			Assert.Equal(docs + "\r\n", File.ReadAllText("Folders.txt", ShiftJis));

			// 残ったタブが選択されたページになる
			File.WriteAllText(Path.Combine(docs, "new.txt"), "");
			prj[0].PageObj.ContextMenu.MenuItems[4].PerformClick();
			Assert.Equal(new[] { "new" }, Texts(prj[0].ListObj));

			// 最後のフォルダも消せる
			Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
			remove.PerformClick();
			Assert.Empty(TabNames());
			Assert.Equal("", File.ReadAllText("Folders.txt", ShiftJis));
			// 選択されたノードが無ければ何もしない
			remove.PerformClick();

			// 削除したフォルダはまた追加できる
			Assert.Equal(0, PressingOK(() => prj.PrjProck(2, music, null)));
			Assert.Equal(new[] { "music.old" }, TabNames());
		}

		[Fact]
		public void RegisteredApplicationIsOfferedAndReadBackBesideTheProgram()
		{
			Project prj = Start(Folder("docs", "a.txt"));
			string viewer = Path.Combine(work, "viewer.sh");

			// The script need not exist; registration only records the path and shows its name
			// without extension.
			prj.PrjProck(3, viewer, null);
			Assert.Equal(new object[] { "viewer" }, Field<ComboBox>("appList").Items.Cast<object>());
			Assert.Equal(new[] { "viewer" }, prj[0].PageObj.ContextMenu.MenuItems[1].MenuItems.Cast<MenuItem>().Select(m => m.Text));

			// 次の起動が別のフォルダからでもプログラムの横から読む
			Assert.Equal(viewer, new Apps()["viewer"]);
		}

		[Fact]
		public void RunSelectedFilesWithTheApplicationInTheComboBox()
		{
			string docs = Folder("docs", "a.txt", "b.md");
			Project prj = Start(docs);
			foreach(ListViewItem item in prj[0].ListObj.Items)
			{
				item.Selected = true;
			}

			// アプリが無ければ何も起動しない
			prj.PrjProck(1, prj[0].RunSTR(), null);

			string args = RegisterRecorder(prj);
			Field<ComboBox>("appList").SelectedIndex = 0;
			prj.PrjProck(1, prj[0].RunSTR(), null);
			// Sorted so the assertion does not depend on the order the files are passed in.
			Assert.Equal(new[] { Path.Combine(docs, "a.txt"), Path.Combine(docs, "b.md") }, WaitLines(args).OrderBy(l => l));

			// ファイルが選択されていなければ何も起動しない
			prj[0].ListObj.SelectedItems.Clear();
			prj[0].PageObj.ContextMenu.MenuItems[0].PerformClick();
		}

		[Fact]
		public void RunSelectedFileWithAnApplicationFromTheSubmenu()
		{
			string docs = Folder("docs", "a.txt", "b.md");
			Project prj = Start(docs);
			string args = RegisterRecorder(prj);
			MenuItem app = prj[0].PageObj.ContextMenu.MenuItems[1].MenuItems[0];
			// Clicked before anything is selected, so it must not start the recorder.
			app.PerformClick();
			prj[0].ListObj.Items.Cast<ListViewItem>().First(i => i.Text == "b").Selected = true;

			app.PerformClick();
			Assert.Equal(new[] { Path.Combine(docs, "b.md") }, WaitLines(args));
		}

		[Fact]
		public void RunSelectedFilesWithTheirAssociatedPrograms()
		{
			// 各スクリプトは起動されると自分の名前に .ran を付けたファイルを作る
			string bin = Folder("bin");
			foreach(string name in new[] { "a.sh", "b.sh" })
			{
				File.WriteAllText(Path.Combine(bin, name), "#!/bin/sh\ntouch \"$0.ran\"\n");
				Process.Start("chmod", "+x " + Path.Combine(bin, name)).WaitForExit();
			}
			Project prj = Start(bin);
			foreach(ListViewItem item in prj[0].ListObj.Items)
			{
				item.Selected = true;
			}

			// Item 2 is clicked first, then item 0 runs the selection; both markers must appear
			// within the wait.
			prj[0].PageObj.ContextMenu.MenuItems[2].PerformClick();
			prj[0].PageObj.ContextMenu.MenuItems[0].PerformClick();
			string[] ran = { Path.Combine(bin, "a.sh.ran"), Path.Combine(bin, "b.sh.ran") };
			WaitFor(() => ran.All(File.Exists));
			Assert.True(ran.All(File.Exists));
		}

		[Fact]
		public void RefreshListsAFileAddedAfterwards()
		{
			string docs = Folder("docs", "a.txt");
			Project prj = Start(docs);
			File.WriteAllText(Path.Combine(docs, "new.txt"), "");

			prj[0].PageObj.ContextMenu.MenuItems[4].PerformClick();
			Assert.Equal(new[] { "a", "new" }, Texts(prj[0].ListObj).OrderBy(t => t));
		}

		[Fact]
		public void OpenFolderHandsTheSelectedTabsFolderToExplorer()
		{
			string stubs = exeDir;
			// Walks up from the program folder to the first ancestor holding a stubs folder, whose
			// scripts are put first on PATH.
			while(!Directory.Exists(Path.Combine(stubs, "stubs")))
			{
				stubs = Path.GetDirectoryName(stubs);
			}
			Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
			string music = Folder("music", "song.mp3");
			Project prj = Start(Folder("docs", "a.txt"), music);
			// Selects the second tab so Open Folder acts on music rather than docs.
			Tabs.SelectedIndex = 1;

			// Waits until the listing shows song.mp3, since the stub runs asynchronously.
			string shown = ChildOutput(prj[1].PageObj.ContextMenu.MenuItems[5].PerformClick, "song.mp3");
			Assert.Contains("explorer: " + music, shown);
			Assert.Contains("song.mp3", shown);
		}

		[Fact]
		public void TreeAndTabsSelectEachOther()
		{
			Start(Folder("docs"), Folder("music"));

			Tree.SelectedNode = Tree.Nodes[0].Nodes[1];
			Assert.Equal("music", Tabs.SelectedTab.Text);

			Tabs.SelectedIndex = 0;
			Assert.Equal("docs", Tree.SelectedNode.Text);
		}

		[Fact]
		public void ColumnClickSortsByTheColumnsTypeAndTheSameColumnAgainReverses()
		{
			// 大きさ 10, 4, 6 バイト。Mono では作成日時に古い方の更新日時が使われる
			string docs = Folder("docs", "abcdef.txt", "b.md", "cc.csv");
			File.SetLastWriteTime(Path.Combine(docs, "abcdef.txt"), new DateTime(2024, 1, 10));
			File.SetLastWriteTime(Path.Combine(docs, "b.md"), new DateTime(2023, 12, 1));
			ListView view = Start(docs)[0].ListObj;
			// OnColumnClick is protected, so it is invoked by reflection to raise a real column
			// click.
			MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
			Func<int, string[]> sortBy = column =>
			{
				click.Invoke(view, new object[] { new ColumnClickEventArgs(column) });
				return Texts(view);
			};

			// Sizes 4, 6 and 10 give ascending order; the next click on column 2 reverses it.
			Assert.Equal(new[] { "b", "cc", "abcdef" }, sortBy(2));
			Assert.Equal(new[] { "abcdef", "cc", "b" }, sortBy(2));
			// After that reversal the expected orders for the other columns are all descending: cc
			// is newest, then abcdef, then b.
			Assert.Equal(new[] { "cc", "abcdef", "b" }, sortBy(3));
			// Column 1 sorts by extension: .txt, .md, .csv.
			Assert.Equal(new[] { "abcdef", "b", "cc" }, sortBy(1));
			Assert.Equal(new[] { "cc", "b", "abcdef" }, sortBy(0));
		}
	}
}
