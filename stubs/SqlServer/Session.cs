// Stand-in for Microsoft SQL Server, for this project's development and tests only: it speaks the part of TDS
// that Mono's System.Data.SqlClient uses, and MariaDB does all the work. This file: one client connection,
// served on its own MariaDB connection (pre-login, login, SQL batches, RPC calls, attention).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    class Session
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        static readonly Regex ProcedureNameOnly = new Regex(@"^\s*(?:\[?dbo\]?\.)?\[?([A-Za-z_][A-Za-z0-9_]*)\]?\s*;?\s*$");

        readonly TcpClient client;
        readonly string connectionString;
        TdsReader reader;
        TdsWriter writer;
        MySqlConnection db;

        class Parameter
        {
            public string Name;
            public bool Output;
            public TdsType Type;
            public object Value;
        }

        public Session(TcpClient client, string connectionString)
        {
            this.client = client;
            this.connectionString = connectionString;
        }

        public void Run()
        {
            using (client)
            using (db = new MySqlConnection(connectionString))
            {
                var stream = client.GetStream();
                reader = new TdsReader(stream);
                writer = new TdsWriter(stream);
                while (true)
                {
                    var message = reader.ReadMessage();
                    if (message == null) return;
                    var (type, payload) = message.Value;
                    switch (type)
                    {
                        case PreLogin: AnswerPreLogin(); break;
                        case Login7: AnswerLogin(payload); break;
                        case SqlBatch: RunBatch(payload); break;
                        case Rpc: RunRpc(payload); break;
                        case Attention:
                            writer.Done(TdsToken.Done, TdsToken.DoneAttention, 0, 0);
                            writer.EndMessage();
                            break;
                        default:
                            Console.WriteLine($"Unsupported TDS message type 0x{type:X2}; closing the connection.");
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SQL Server, which can encrypt the login or the whole connection, this stub always
        /// answers that encryption is not supported, so no TLS handshake follows and the login
        /// packet arrives unencrypted.
        /// </summary>
        void AnswerPreLogin()
        {
            // Options: VERSION (16.0.1000), ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off.
            byte[][] values =
            {
                new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 },
            };
            int offset = values.Length * 5 + 1;
            for (byte option = 0; option < values.Length; option++)
            {
                writer.Byte(option);
                writer.Byte((byte)(offset >> 8)); writer.Byte((byte)offset);
                writer.Byte((byte)(values[option].Length >> 8)); writer.Byte((byte)values[option].Length);
                offset += values[option].Length;
            }
            writer.Byte(0xFF);
            foreach (var v in values) writer.Bytes(v);
            writer.EndMessage();
        }

        void AnswerLogin(byte[] payload)
        {
            int packetSize = BitConverter.ToInt32(payload, 8);
            // The database the login asks for (Initial Catalog); with none, SQL Server's default is master, where
            // MariaDB has no database, so no procedure is found.
            string database = Encoding.Unicode.GetString(payload, BitConverter.ToUInt16(payload, 68), 2 * BitConverter.ToUInt16(payload, 70));
            // The login's user name and password are never checked: MariaDB is opened with the
            // stub's own connection string, where SQL Server refuses a wrong login with error
            // 18456.
            db.Open();
            if (database.Length > 0) db.ChangeDatabase(database); else database = "master";
            writer.LengthToken(TdsToken.EnvChange, w => { w.Write((byte)1); TdsWriter.WriteBVarChar(w, database); TdsWriter.WriteBVarChar(w, "master"); });
            writer.LengthToken(TdsToken.EnvChange, w => { w.Write((byte)7); w.Write((byte)5); w.Write(TdsType.DefaultCollation); w.Write((byte)0); });
            writer.LengthToken(TdsToken.LoginAck, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                TdsWriter.WriteBVarChar(w, "Microsoft SQL Server");
                w.Write(new byte[] { 16, 0, 0x03, 0xE8 });
            });
            writer.LengthToken(TdsToken.EnvChange, w =>
            {
                w.Write((byte)4); TdsWriter.WriteBVarChar(w, packetSize.ToString()); TdsWriter.WriteBVarChar(w, "4096");
            });
            writer.Done(TdsToken.Done, 0, 0, 0);
            writer.EndMessage();
            writer.PacketSize = packetSize;
        }

        /// <summary>Skips ALL_HEADERS at the start of a batch or RPC request.</summary>
        static int SkipAllHeaders(byte[] payload) => payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;

        void RunBatch(byte[] payload)
        {
            int start = SkipAllHeaders(payload);
            string text = Encoding.Unicode.GetString(payload, start, payload.Length - start);
            var name = ProcedureNameOnly.Match(text);
            if (name.Success)
            {
                CallProcedure(name.Groups[1].Value, new List<Parameter>(), TdsToken.Done);
                return;
            }
            // Batch text goes to MariaDB unchanged and must be MariaDB SQL, so T-SQL that MariaDB
            // lacks fails here even though SQL Server would run it.
            RunText(text, new List<Parameter>(), TdsToken.Done, TdsToken.Done);
        }

        /// <summary>Runs SQL text on MariaDB with the parameters by name (@name in both) and sends back what it gives.</summary>
        void RunText(string text, IEnumerable<Parameter> parameters, byte resultsDoneToken, byte doneToken)
        {
            try
            {
                using (var cmd = new MySqlCommand(text, db))
                {
                    foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Name, p.Value);
                    using (var r = cmd.ExecuteReader())
                    {
                        SendResults(r, resultsDoneToken);
                        writer.Done(doneToken, r.RecordsAffected >= 0 ? TdsToken.DoneCount : (ushort)0, 0, Math.Max(r.RecordsAffected, 0));
                    }
                }
            }
            catch (MySqlException e)
            {
                SendError(e, "", doneToken);
            }
            writer.EndMessage();
        }

        void RunRpc(byte[] payload)
        {
            var r = new PayloadReader(payload, SkipAllHeaders(payload));
            int nameLength = r.UShort();
            // A name length of 0xFFFF means a procedure by number; SqlClient sends text with parameters as number 10.
            string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
            r.UShort(); // option flags
            var parameters = new List<Parameter>();
            try
            {
                while (!r.AtEnd && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF)
                {
                    var p = new Parameter { Name = r.Unicode(r.Byte()) };
                    byte status = r.Byte();
                    p.Output = (status & 0x01) != 0;
                    p.Type = TdsType.Read(r);
                    p.Value = p.Type.ReadValue(r);
                    if ((status & 0x02) != 0) p.Value = DBNull.Value;
                    parameters.Add(p);
                }
            }
            catch (NotSupportedException e)
            {
                writer.Error(50000, e.Message, procedure);
                writer.Done(TdsToken.DoneProc, TdsToken.DoneError, 0, 0);
                writer.EndMessage();
                return;
            }
            string name = ProcedureNameOnly.Match(procedure) is var m && m.Success ? m.Groups[1].Value : procedure;
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase) && parameters.Count >= 2)
            {
                // The statement, the parameters' declarations, then the parameters themselves.
                RunText(parameters[0].Value.ToString(), parameters.Skip(2), TdsToken.DoneInProc, TdsToken.DoneProc);
                return;
            }
            CallProcedure(name, parameters, TdsToken.DoneProc);
        }

        /// <summary>Calls a MariaDB procedure as SQL Server would: parameters by name, output values sent back.</summary>
        void CallProcedure(string procedure, List<Parameter> sent, byte doneToken)
        {
            try
            {
                var declared = new List<(string Name, string Mode)>();
                using (var cmd = new MySqlCommand(
                    "SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
                    "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' " +
                    "AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db))
                {
                    cmd.Parameters.AddWithValue("@name", procedure);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) declared.Add((r.GetString(0), r.GetString(1)));
                }

                var call = new MySqlCommand { Connection = db };
                var arguments = new List<string>();
                var outputs = new List<(Parameter Sent, string Variable)>();
                var setVariables = new List<string>();
                for (int i = 0; i < declared.Count; i++)
                {
                    // Parameters are bound by name only. A sent parameter with no name, or with a
                    // name the procedure lacks, is dropped, and a declared one that was not sent
                    // gets NULL. SQL Server instead binds unnamed parameters by position and
                    // rejects unknown names and missing parameters that have no default.
                    var p = sent.FirstOrDefault(s => string.Equals(s.Name.TrimStart('@'), declared[i].Name, StringComparison.OrdinalIgnoreCase));
                    string value = "@standInValue" + i;
                    call.Parameters.AddWithValue(value, p?.Value ?? DBNull.Value);
                    if (declared[i].Mode == "IN") { arguments.Add(value); continue; }
                    string variable = "@standInOutput" + i;
                    setVariables.Add($"SET {variable} = {value};");
                    arguments.Add(variable);
                    if (p != null && p.Output) outputs.Add((p, variable));
                }
                call.CommandText = string.Concat(setVariables) + $"CALL `{procedure}`({string.Join(", ", arguments)})";
                int affected;
                using (call)
                using (var r = call.ExecuteReader())
                {
                    SendResults(r, TdsToken.DoneInProc);
                    affected = r.RecordsAffected;
                }
                // The return status is always 0, whatever the procedure does, whereas SQL Server
                // sends the value the procedure returns.
                writer.Byte(TdsToken.ReturnStatus); writer.Int(0);
                if (outputs.Count > 0)
                {
                    using (var cmd = new MySqlCommand("SELECT " + string.Join(", ", outputs.Select(o => o.Variable)), db))
                    using (var r = cmd.ExecuteReader())
                    {
                        r.Read();
                        for (int i = 0; i < outputs.Count; i++)
                        {
                            var p = outputs[i].Sent;
                            writer.Byte(TdsToken.ReturnValue);
                            writer.UShort(sent.IndexOf(p));
                            writer.BVarChar(p.Name);
                            writer.Byte(0x01);
                            writer.Int(0); writer.UShort(0x0001);
                            p.Type.Write(writer);
                            p.Type.WriteValue(writer, ToOutputValue(r.GetValue(i), p.Type));
                        }
                    }
                }
                writer.Done(doneToken, affected >= 0 ? TdsToken.DoneCount : (ushort)0, 0, Math.Max(affected, 0));
            }
            catch (Exception e) when (e is MySqlException || e is NotSupportedException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                SendError(e, procedure, doneToken);
            }
            writer.EndMessage();
        }

        /// <summary>User variables come back as MariaDB stores them; turn them into what the output type takes.</summary>
        static object ToOutputValue(object v, TdsType type)
        {
            if (v is DBNull) return v;
            if (type.Id == TdsType.DateTimeN && v is string s) return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            if (type.Id == TdsType.DateTimeN && v is byte[] b) return DateTime.Parse(Encoding.UTF8.GetString(b), System.Globalization.CultureInfo.InvariantCulture);
            return v;
        }

        void SendError(Exception e, string procedure, byte doneToken)
        {
            // Error numbers are MariaDB's own, or 50000 for other exceptions, so code that checks
            // SqlException.Number sees numbers that differ from those SQL Server gives for the
            // same fault.
            int number = e is MySqlException me ? me.Number : 50000;
            writer.Error(number, e.Message, procedure);
            writer.Done(doneToken, TdsToken.DoneError, 0, 0);
        }

        /// <summary>Sends every result set of the reader: COLMETADATA, ROWs, and a DONE with the row count.</summary>
        void SendResults(MySqlDataReader r, byte doneToken)
        {
            do
            {
                if (r.FieldCount == 0) continue;
                var columns = r.GetColumnSchema().Cast<MySqlDbColumn>().ToList();
                var types = columns.Select(MapColumn).ToList();
                writer.Byte(TdsToken.ColMetadata);
                writer.UShort(columns.Count);
                for (int i = 0; i < columns.Count; i++)
                {
                    writer.Int(0);
                    writer.UShort(0x0001);
                    types[i].Write(writer);
                    writer.BVarChar(columns[i].ColumnName);
                }
                long rows = 0;
                while (r.Read())
                {
                    writer.Byte(TdsToken.Row);
                    for (int i = 0; i < columns.Count; i++) types[i].WriteValue(writer, r.GetValue(i));
                    rows++;
                }
                writer.Done(doneToken, TdsToken.DoneMore | TdsToken.DoneCount, TdsToken.CmdSelect, rows);
            } while (r.NextResult());
        }

        /// <summary>The TDS type of a MariaDB column, from MariaDB's own type (not from the .NET value).</summary>
        static TdsType MapColumn(MySqlDbColumn c)
        {
            switch (c.ProviderType)
            {
                case MySqlDbType.Bool: return new TdsType { Id = TdsType.BitN, MaxLength = 1 };
                case MySqlDbType.Bit: return c.ColumnSize == 1 ? new TdsType { Id = TdsType.BitN, MaxLength = 1 } : new TdsType { Id = TdsType.IntN, MaxLength = 8 };
                case MySqlDbType.UByte: return new TdsType { Id = TdsType.IntN, MaxLength = 1 };
                case MySqlDbType.Byte: case MySqlDbType.Int16: case MySqlDbType.Year: return new TdsType { Id = TdsType.IntN, MaxLength = 2 };
                case MySqlDbType.UInt16: case MySqlDbType.Int24: case MySqlDbType.UInt24: case MySqlDbType.Int32:
                    return new TdsType { Id = TdsType.IntN, MaxLength = 4 };
                case MySqlDbType.UInt32: case MySqlDbType.Int64: case MySqlDbType.UInt64: return new TdsType { Id = TdsType.IntN, MaxLength = 8 };
                case MySqlDbType.Float: return new TdsType { Id = TdsType.FltN, MaxLength = 4 };
                case MySqlDbType.Double: return new TdsType { Id = TdsType.FltN, MaxLength = 8 };
                case MySqlDbType.Decimal: case MySqlDbType.NewDecimal:
                    return new TdsType
                    {
                        Id = TdsType.DecimalN, MaxLength = 17,
                        Precision = (byte)Math.Clamp(c.NumericPrecision ?? 18, 1, 38), Scale = (byte)Math.Clamp(c.NumericScale ?? 0, 0, 38),
                    };
                case MySqlDbType.DateTime: case MySqlDbType.Timestamp: case MySqlDbType.Date: case MySqlDbType.Newdate:
                    return new TdsType { Id = TdsType.DateTimeN, MaxLength = 8 };
                case MySqlDbType.TinyBlob: case MySqlDbType.Blob: case MySqlDbType.MediumBlob: case MySqlDbType.LongBlob:
                case MySqlDbType.Binary: case MySqlDbType.VarBinary: case MySqlDbType.Geometry:
                    return new TdsType { Id = TdsType.BigVarBinary, MaxLength = 0xFFFF };
                default:
                    int size = c.ColumnSize ?? int.MaxValue;
                    return new TdsType { Id = TdsType.NVarChar, MaxLength = size > 0 && size <= 4000 ? size * 2 : 0xFFFF };
            }
        }
    }
}
