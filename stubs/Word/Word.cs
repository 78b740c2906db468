//Plain stand-in for Microsoft Word's automation types, not Word itself: only the members that
//Documentor calls. Each document keeps its typed text, and saving writes it as plain text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Word
{
	public enum WdConstants
	{
		wdToggle
	}

	public enum WdTableFieldSeparator
	{
		wdSeparateByTabs
	}

	public enum WdTableFormat
	{
		wdTableFormatNone
	}

	public enum WdUnits
	{
		wdLine, wdStory
	}

	public enum WdMovementType
	{
		wdExtend
	}

	/// <summary>
	/// The application: its documents, and the selection of the active one.
	/// </summary>
	public class _Application
	{
		/// <summary>
		/// Every application started, as the process list would show them.
		/// </summary>
		public static List<_Application> Running = new List<_Application>();
		public bool Visible;
		public Documents Documents;
		internal _Document active;

		public _Application()
		{
			Documents = new Documents(this);
			Running.Add(this);
		}

		/// <summary>
		/// The selection in the active document.
		/// </summary>
		public Selection Selection
		{
			get { return active.Selection; }
		}

		/// <summary>
		/// Does nothing in this stub, whereas Word brings its window to the front.
		/// </summary>
		public void Activate()
		{
		}
	}

	public class Application : _Application
	{
	}

	/// <summary>
	/// Adds new documents and opens saved ones; either becomes the active document.
	/// </summary>
	public class Documents
	{
		private _Application app;

		internal Documents(_Application app)
		{
			this.app = app;
		}

		/// <summary>
		/// The template is ignored here, whereas Word bases the new document on it.
		/// </summary>
		public _Document Add(ref object template, ref object o2, ref object o3, ref object o4)
		{
			return new _Document(app, "");
		}

		/// <summary>
		/// Reads the file's text into a new document that keeps its name.
		/// </summary>
		public _Document Open(ref object fileName, ref object o2, ref object o3, ref object o4, ref object o5, ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12, ref object o13, ref object o14, ref object o15)
		{
			_Document doc = new _Document(app, File.ReadAllText((string)fileName));
			doc.name = (string)fileName;
			return doc;
		}
	}

	/// <summary>
	/// A document: its text, its selection and the name that it is saved under.
	/// </summary>
	public class _Document
	{
		internal Selection Selection = new Selection();
		internal string name;
		private _Application app;

		internal _Document(_Application app, string text)
		{
			this.app = app;
			Selection.Text.Append(text);
			Activate();
		}

		public void Activate()
		{
			app.active = this;
		}

		/// <summary>
		/// Writes the text to the given file and keeps its name for Save.
		/// </summary>
		public void SaveAs(ref object fileName, ref object o2, ref object o3, ref object o4, ref object o5, ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12, ref object o13, ref object o14, ref object o15, ref object o16)
		{
			name = (string)fileName;
			Save();
		}

		public void Save()
		{
			File.WriteAllText(name, Selection.Text.ToString());
		}
	}

	public class Font
	{
		/// <summary>
		/// Setting Bold changes no text in this stub, whereas Word formats the selection with it.
		/// </summary>
		public int Bold;
	}

	/// <summary>
	/// The selected part of a document's text, from Start to its end; an empty one is the cursor.
	/// </summary>
	public class Selection
	{
		internal StringBuilder Text = new StringBuilder();
		public Font Font = new Font();
		private int start;
		private int end;

		/// <summary>
		/// The selection's start; past the end of the text it stops there.
		/// </summary>
		public int Start
		{
			get { return start; }
			set
			{
				start = Math.Min(value, Text.Length);
				end = Math.Max(end, start);
			}
		}

		public int End
		{
			get { return end; }
		}

		/// <summary>
		/// Replaces the selected text and leaves the cursor after it.
		/// </summary>
		public void TypeText(string text)
		{
			Text.Remove(start, end - start).Insert(start, text);
			start = end = start + text.Length;
		}

		public void TypeParagraph()
		{
			TypeText("\n");
		}

		public void SetRange(int start, int end)
		{
			this.start = Math.Min(start, Text.Length);
			this.end = Math.Min(Math.Max(end, this.start), Text.Length);
		}

		/// <summary>
		/// Leaves the tab-separated text as it stands.
		/// </summary>
		public void ConvertToTable(ref object separator, ref object o2, ref object o3, ref object o4, ref object o5, ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12, ref object o13, ref object o14, ref object o15, ref object o16)
		{
		}

		/// <summary>
		/// Extends the selection to the end of the text.
		/// </summary>
		public void EndKey(ref object unit, ref object extend)
		{
			end = Text.Length;
		}

		/// <summary>
		/// Moves the selection's end down by the given number of lines.
		/// </summary>
		public void MoveEnd(ref object unit, ref object count)
		{
			for (int i = 0; i < (int)count && end < Text.Length; i++)
			{
				int line = Text.ToString().IndexOf('\n', end);
				end = line < 0 ? Text.Length : line + 1;
			}
		}
	}
}
