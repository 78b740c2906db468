/*
 * Drives the DB Documenter form through Windows Forms while a 100 ms timer records and closes
 * every other open window, so no test blocks on one. Main is run by reflection, and Generate fills
 * the form and clicks its button once per database. The column test first builds a PostgreSQL
 * database with psql, then looks for the expected tab-separated lines in the written file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DBDocumentor.Tests
{
	public class DocumentorTests
	{
		[Fact]
		public void MainOpensTheWindow()
		{
			List<string> seen = new List<string>();
			// At 100 ms a tick, more than 100 ticks means about ten seconds, after which the
			// message loop is ended.
			int ticks = 0;
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += (s, e) =>
				{
					//Never wait on a window that did not open
					if (++ticks > 100)
						Application.Exit();
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					{
						// Title, whether fileName and databaseName are text boxes, and the button
						// text, joined by "|".
						seen.Add(form.Text + "|" + (form.Controls["fileName"] is TextBox) + "|" + (form.Controls["databaseName"] is TextBox) + "|" + form.Controls["btnGenerate"]?.Text);
						form.Close();
					}
				};
				timer.Start();
				// Main is not public, hence NonPublic and Static.
				typeof(Documentor).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			}
			Assert.Equal(new[] { "DB Documenter|True|True|Generate Word Document" }, seen);
		}

		[Fact]
		public void GenerateWritesEachTableWithItsColumns()
		{
			// WITH (FORCE) drops it even while connections to it remain.
			Psql("postgres", "DROP DATABASE IF EXISTS dbdocumentor_test WITH (FORCE)");
			Psql("postgres", "CREATE DATABASE dbdocumentor_test");
			Psql("dbdocumentor_test", "CREATE TABLE customer (id int NOT NULL, name varchar(40), notes text); CREATE TABLE orders (order_no bigint NOT NULL, item varchar(10) NOT NULL)");
			string file = Path.GetTempFileName();
			//A database with no tables first, then one with two
			Assert.Empty(Generate(file, "postgres", "dbdocumentor_test"));
			string text = File.ReadAllText(file);
			string header = "\nField Name \tData Type \tSize\tRequired\n";
			// A nullable column shows 8 under Required, a NOT NULL one 0, and text has size -1.
			foreach (string expected in new[] { "customer" + header, "orders" + header, "\nid\tint4\t4\t0\n", "\nname\tvarchar\t40\t8\n", "\nnotes\ttext\t-1\t8\n", "\norder_no\tint8\t8\t0\n", "\nitem\tvarchar\t10\t0\n" })
				Assert.Contains(expected, text);
		}

		[Fact]
		public void UnknownDatabaseShowsItsMessage()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".doc");
			Assert.Equal(new[] { "DBDocumentor" }, Generate(file, "dbdocumentor_missing"));
			Assert.False(File.Exists(file));
			// No Word application may be left hidden.
			Assert.DoesNotContain(Word._Application.Running, app => !app.Visible);
		}

		/// <summary>
		/// Fills in the form, clicks "Generate Word Document" for each database and returns the titles of the message boxes that it opened, each closed by a timer.
		/// </summary>
		static List<string> Generate(string file, params string[] databases)
		{
			List<string> boxes = new List<string>();
			using (Documentor form = new Documentor())
			using (Timer timer = new Timer())
			{
				form.Show();
				form.Controls["fileName"].Text = file;
				timer.Interval = 100;
				timer.Tick += (s, e) =>
				{
					// ToList copies OpenForms before Close changes it.
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
					{
						boxes.Add(box.Text);
						box.Close();
					}
				};
				timer.Start();
				foreach (string database in databases)
				{
					form.Controls["databaseName"].Text = database;
					((Button)form.Controls["btnGenerate"]).PerformClick();
				}
			}
			return boxes;
		}

		static void Psql(string database, string sql)
		{
			// ON_ERROR_STOP makes psql exit non-zero on the first error.
			Process psql = Process.Start(new ProcessStartInfo("psql", "-q -v ON_ERROR_STOP=1 -d " + database + " -c \"" + sql + "\"") { UseShellExecute = false });
			psql.WaitForExit();
			Assert.Equal(0, psql.ExitCode);
		}
	}
}
