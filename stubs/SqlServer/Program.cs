//Stand-in for SQL Server, not SQL Server itself: it speaks just enough TDS 7.4 for the SqlClient of
//Mono's System.Data and hands each statement, with its parameters, on to PostgreSQL unchanged.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace SqlServer
{
	class Program
	{
		static string catalog = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.sql"));

		/// <summary>
		/// Listens on SqlClient's default port, one thread per connection.
		/// </summary>
		static void Main()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => Serve(client)).Start();
			}
		}

		/// <summary>
		/// Answers the client's messages until it closes: PRELOGIN, LOGIN7, then SQL batches and RPCs.
		/// </summary>
		static void Serve(TcpClient client)
		{
			NpgsqlConnection pg = null;
			try
			{
				Stream stream = client.GetStream();
				while (true)
				{
					byte type;
					byte[] msg = Read(stream, out type);
					MemoryStream reply = new MemoryStream();
					BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
					if (type == 0x12)
						w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 });
					else if (type == 0x10)
					{
						//An empty database name falls back to the login's default database
						NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder("Host=/var/run/postgresql;Pooling=false");
						csb.Database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), 2 * BitConverter.ToUInt16(msg, 70));
						if (csb.Database == "")
							csb.Database = "postgres";
						try
						{
							// Connects over the local socket without the login's user name or
							// password, so any credentials are accepted. SQL Server checks them.
							pg = new NpgsqlConnection(csb.ConnectionString);
							pg.Open();
							new NpgsqlCommand(catalog, pg).ExecuteNonQuery();
						}
						catch (PostgresException ex)
						{
							Error(w, 18456, ex.MessageText);
							Send(stream, reply);
							return;
						}
						w.Write((byte)0xAD);
						w.Write((short)(10 + 2 * "SqlServer".Length));
						w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
						Text(w, "SqlServer", false);
						w.Write(new byte[] { 1, 0, 0, 0, 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
						Done(w, 0, 0, 0);
					}
					else
						Execute(w, Command(msg, type, pg));
					Send(stream, reply);
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (pg != null)
					pg.Dispose();
				client.Close();
			}
		}

		/// <summary>
		/// Reads one message, joining its packets until the last one.
		/// </summary>
		static byte[] Read(Stream stream, out byte type)
		{
			MemoryStream msg = new MemoryStream();
			byte[] header = new byte[8];
			do
			{
				stream.ReadExactly(header);
				byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
				stream.ReadExactly(body);
				msg.Write(body);
			}
			while ((header[1] & 1) == 0);
			type = header[0];
			return msg.ToArray();
		}

		/// <summary>
		/// Sends a reply in packets of at most 4096 bytes.
		/// </summary>
		static void Send(Stream stream, MemoryStream reply)
		{
			byte[] data = reply.ToArray();
			int at = 0;
			byte id = 1;
			do
			{
				int n = Math.Min(4088, data.Length - at);
				byte[] packet = new byte[n + 8];
				packet[0] = 4;
				packet[1] = (byte)(at + n == data.Length ? 1 : 0);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[6] = id++;
				Array.Copy(data, at, packet, 8, n);
				stream.Write(packet);
				at += n;
			}
			while (at < data.Length);
		}

		/// <summary>
		/// The PostgreSQL command for a SQL batch, or for an RPC call of sp_executesql with its parameters.
		/// </summary>
		static NpgsqlCommand Command(byte[] msg, byte type, NpgsqlConnection pg)
		{
			//Both start with ALL_HEADERS, whose first DWORD is its length
			int p = BitConverter.ToInt32(msg, 0);
			NpgsqlCommand cmd = new NpgsqlCommand(null, pg);
			if (type == 0x01)
				cmd.CommandText = Encoding.Unicode.GetString(msg, p, msg.Length - p);
			//Past ProcID and option flags: name, status, TYPE_INFO and value of each parameter
			for (int i = 0, q = p + 6; type == 0x03 && q < msg.Length; i++)
			{
				string name = Encoding.Unicode.GetString(msg, q + 1, 2 * msg[q]);
				q += 2 + 2 * msg[q];
				object value;
				int n;
				// Only NVARCHAR and INTN parameters are read here, and any other type is read as
				// INTN. SQL Server accepts all of its types.
				if (msg[q] == 0xE7)
				{
					n = BitConverter.ToUInt16(msg, q + 8);
					value = n == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(msg, q + 10, n);
					q += 10 + n % 0xFFFF;
				}
				else
				{
					n = msg[q + 2];
					value = n == 8 ? BitConverter.ToInt64(msg, q + 3) : n == 4 ? BitConverter.ToInt32(msg, q + 3) : (object)DBNull.Value;
					q += 3 + n;
				}
				if (i == 0)
					cmd.CommandText = (string)value;
				else if (i > 1)
					cmd.Parameters.AddWithValue(name, value);
			}
			return cmd;
		}

		/// <summary>
		/// Runs the command and writes its result sets; a PostgreSQL error comes back as an ERROR token.
		/// </summary>
		static void Execute(BinaryWriter w, NpgsqlCommand cmd)
		{
			try
			{
				using (NpgsqlDataReader reader = cmd.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount == 0)
							continue;
						//Integers go as INTN of their size, everything else as NVARCHAR
						int[] sizes = new int[reader.FieldCount];
						w.Write((byte)0x81);
						w.Write((short)sizes.Length);
						for (int i = 0; i < sizes.Length; i++)
						{
							Type t = reader.GetFieldType(i);
							sizes[i] = t == typeof(long) ? 8 : t == typeof(int) ? 4 : t == typeof(short) ? 2 : 0;
							w.Write(0);
							w.Write((short)1);
							w.Write(sizes[i] > 0 ? new byte[] { 0x26, (byte)sizes[i] } : new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
							Text(w, reader.GetName(i), false);
						}
						long rows = 0;
						for (; reader.Read(); rows++)
						{
							w.Write((byte)0xD1);
							for (int i = 0; i < sizes.Length; i++)
							{
								object value = reader.GetValue(i);
								if (sizes[i] > 0)
								{
									w.Write((byte)(value is DBNull ? 0 : sizes[i]));
									if (!(value is DBNull))
										w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, sizes[i]);
								}
								else if (value is DBNull)
									w.Write((short)-1);
								else
									Text(w, Convert.ToString(value, CultureInfo.InvariantCulture), true);
							}
						}
						Done(w, 0x11, 0xC1, rows);
					}
					while (reader.NextResult());
				}
				Done(w, 0, 0, 0);
			}
			catch (PostgresException ex)
			{
				// Every PostgreSQL error gets number 50000, whereas SQL Server gives each error
				// its own number.
				Error(w, 50000, ex.MessageText);
			}
		}

		/// <summary>
		/// Writes text as UCS-2 behind its length: in characters for a B_VARCHAR, in bytes for a value.
		/// </summary>
		static void Text(BinaryWriter w, string text, bool value)
		{
			if (value)
				w.Write((short)(2 * text.Length));
			else
				w.Write((byte)text.Length);
			w.Write(text.ToCharArray());
		}

		static void Done(BinaryWriter w, short status, short command, long rows)
		{
			w.Write((byte)0xFD);
			w.Write(status);
			w.Write(command);
			w.Write(rows);
		}

		/// <summary>
		/// Writes an ERROR token of class 16 with the message, and a DONE that marks the error.
		/// </summary>
		static void Error(BinaryWriter w, int number, string message)
		{
			w.Write((byte)0xAA);
			w.Write((short)(14 + 2 * message.Length));
			w.Write(number);
			w.Write(new byte[] { 1, 16 });
			w.Write((short)message.Length);
			w.Write(message.ToCharArray());
			w.Write(new byte[] { 0, 0, 0, 0, 0, 0 });
			Done(w, 2, 0, 0);
		}
	}
}
