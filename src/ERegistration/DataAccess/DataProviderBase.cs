/*
 * The base for the data providers. Each call opens its own SQLite connection, building the
 * database from Schema.sql when the file is missing, and maps objects to SQL by reflection.
 * Simple-typed properties become @-parameters, and rows read back fill the properties whose names
 * equal column names. Save chooses insert or update by whether the [table]Id key is empty, and
 * stamps modification columns when the table has them. Table and column names go into the SQL
 * text, while values are bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace GalteTec.Client.Cytebex.ERegistration.DataAccess
{
    //Reads and writes the entities by name: a column and the property of the same name hold the same value
    public abstract class DataProviderBase
    {
        /// <summary>
        /// Serializes the existence check, the open and the schema run across threads, so two first
        /// connections cannot both find no file and both apply the schema.
        /// </summary>
        private static readonly object DatabaseCreateLock = new object();

        protected static SqliteConnection OpenConnection()
        {
            // If no connection string named ERegistration is configured, the indexer gives null
            // and this line throws NullReferenceException.
            string connectionString = ConfigurationManager.ConnectionStrings["ERegistration"].ConnectionString;
            SqliteConnection connection = new SqliteConnection(connectionString);
            lock (DatabaseCreateLock)
            {
                // Checked before Open, because opening SQLite creates a missing file, after which
                // a new database could no longer be told apart.
                bool isNewDatabase = !File.Exists(new SqliteConnectionStringBuilder(connectionString).DataSource);
                connection.Open();
                if (isNewDatabase)
                {
                    // Schema.sql is read from the application base directory and run as one
                    // command, only on this first open.
                    using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            // The caller owns the open connection and must dispose it, as the helpers below do
            // with using.
            return connection;
        }

        protected static Dictionary<string, object> GetValues(object item)
        {
            // Keeps only column-typed properties, named as the property, e.g. a Patient yields
            // FirstName and DateOfBirth but not Addresses or CurrentChangeAudits.
            return item.GetType().GetProperties().Where(p => IsColumnType(p.PropertyType)).ToDictionary(p => p.Name, p => p.GetValue(item, null));
        }

        private static bool IsColumnType(Type type)
        {
            // Nullable types are judged by their underlying type, so DateTime? and bool? count.
            // IsPrimitive covers bool, int and the other built-in numerics, and decimal and
            // DateTime are added because they are not primitive.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal);
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object parameters)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            if (parameters != null)
            {
                // A dictionary is used as it is, which lets Search, Insert and Save pass prebuilt
                // pairs. Any other object, such as new { Id = id }, has its column-typed
                // properties read.
                foreach (KeyValuePair<string, object> parameter in (parameters as Dictionary<string, object>) ?? GetValues(parameters))
                {
                    // A null value is bound as DBNull.Value so SQLite receives NULL, instead of
                    // the parameter having no value.
                    command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value ?? DBNull.Value);
                }
            }
            return command;
        }

        protected static int Execute(string sql, object parameters)
        {
            using (SqliteConnection connection = OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        //The first column of the first row, or "" where there is none
        protected static string GetValue(string sql, object parameters)
        {
            using (SqliteConnection connection = OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, parameters))
            {
                object value = command.ExecuteScalar();
                // ExecuteScalar gives null when there is no row and DBNull for a NULL cell, and
                // both become "". Anything else becomes its ToString, e.g. integer 5 gives "5".
                return (value == null || value == DBNull.Value) ? "" : value.ToString();
            }
        }

        protected static List<T> GetList<T>(string sql, object parameters) where T : new()
        {
            List<T> result = new List<T>();
            using (SqliteConnection connection = OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns match properties by exact, case-sensitive name. A column with no
                        // writable property of that name, or a NULL cell, is skipped, and the
                        // property keeps its default.
                        PropertyInfo property = typeof(T).GetProperty(reader.GetName(i));
                        if (property != null && property.CanWrite && !reader.IsDBNull(i))
                        {
                            // ChangeType converts the stored value to the property's type (the
                            // underlying type for Nullable properties), e.g. an integer 1 becomes
                            // true in a bool property. A value that cannot convert throws.
                            property.SetValue(item, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType), null);
                        }
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        //The row whose [table]Id is the key, or null where there is none
        protected static T GetItem<T>(string table, string id) where T : class, new()
        {
            // E.g. table "Patient" with id "p1" runs SELECT * FROM "Patient" WHERE PatientId =
            // @Id. A null id binds NULL, which equals no row, so the result is null.
            return GetList<T>("SELECT * FROM \"" + table + "\" WHERE " + table + "Id = @Id", new { Id = id }).FirstOrDefault();
        }

        //The column of the first row that holds all the values given, or "" where none does: empty values are left out
        protected static string Search(string table, string column, object values)
        {
            // Only non-empty string values become criteria. Values of any other type fail the
            // as-string cast and are dropped, so e.g. new { PatientHospitalNumber = "123",
            // CrmReference = "" } searches on PatientHospitalNumber alone.
            Dictionary<string, object> criteria = GetValues(values).Where(p => !string.IsNullOrEmpty(p.Value as string)).ToDictionary(p => p.Key, p => p.Value);
            if (criteria.Count == 0)
            {
                // With no criteria no query runs, so an all-empty search cannot match every row.
                return "";
            }
            // Criteria are joined with AND as name = @name, so each property name must be a column
            // of the table; if several rows match, the first SQLite returns is used.
            return GetValue("SELECT " + column + " FROM \"" + table + "\" WHERE " + string.Join(" AND ", criteria.Keys.Select(p => p + " = @" + p)), criteria);
        }

        protected static void Insert(string table, Dictionary<string, object> values)
        {
            // Each key serves as the column name and, with @ added, as the parameter name, e.g.
            // keys A and B give INSERT INTO "T" (A, B) VALUES (@A, @B).
            Execute("INSERT INTO \"" + table + "\" (" + string.Join(", ", values.Keys) + ") VALUES (" + string.Join(", ", values.Keys.Select(p => "@" + p)) + ")", values);
        }

        //Inserts the item where its [table]Id is empty, setting it, and updates the row otherwise
        protected static void Save(string table, object item, string userId)
        {
            // The table's real columns are read first, so a property with no matching column is
            // left out rather than breaking the statement. This read and the write below use
            // separate connections, with no transaction spanning them.
            List<string> columns = GetList<TableColumn>("SELECT name AS Name FROM pragma_table_info('" + table + "')", null).Select(p => p.Name).ToList();
            Dictionary<string, object> values = GetValues(item).Where(p => columns.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            // Stamped only when the table has LastModifiedByUserId, overriding any value on the
            // item. DateLastModified is written as well, so such a table needs that column too.
            if (columns.Contains("LastModifiedByUserId"))
            {
                values["LastModifiedByUserId"] = userId;
                values["DateLastModified"] = DateTime.Now;
            }
            PropertyInfo key = item.GetType().GetProperty(table + "Id");
            // The key property must exist and be a string named [table]Id, e.g. PatientId for
            // table Patient; an empty key means a new row.
            if (string.IsNullOrEmpty((string)key.GetValue(item, null)))
            {
                // The new GUID is written back to the caller's object before the insert, so the
                // caller can read the id afterwards, even if the insert then throws.
                key.SetValue(item, Guid.NewGuid().ToString(), null);
                values[key.Name] = key.GetValue(item, null);
                Insert(table, values);
            }
            else
            {
                // Every mapped column, the key included, is set on the row whose key matches. An
                // id that matches no row updates nothing and raises no error.
                Execute("UPDATE \"" + table + "\" SET " + string.Join(", ", values.Keys.Select(p => p + " = @" + p)) + " WHERE " + key.Name + " = @" + key.Name, values);
            }
        }

        //Stores the rows of an entity's change audits against it, then empties them
        protected static void SaveChangeAudits(string table, DataTable changeAudits, string keyColumn, string id, string userId)
        {
            if (changeAudits == null)
            {
                return;
            }
            foreach (DataRow row in changeAudits.Rows)
            {
                // Each DataTable column becomes an insert column of the same name, so the audit
                // table must have all of them.
                Dictionary<string, object> values = changeAudits.Columns.Cast<DataColumn>().ToDictionary(p => p.ColumnName, p => row[p]);
                // Set after the row's own values, so the key, creation time and user override any
                // DataTable columns of those names.
                values[keyColumn] = id;
                values["DateCreated"] = DateTime.Now;
                values["CreatedByUserId"] = userId;
                Insert(table, values);
            }
            // Cleared only after every row is inserted, so a later save does not store them again.
            // If an insert throws, all rows stay, including those already stored.
            changeAudits.Rows.Clear();
        }

        private class TableColumn
        {
            public string Name { get; set; }
        }
    }
}
