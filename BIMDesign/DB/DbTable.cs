using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace milavan.BIMDesign.DB
{
    /// <summary>
    /// One row of the table named as T. Each call reads the project database file afresh; Update
    /// writes the row back and saves the file. A missing value reads as null (nullable fields and
    /// strings) or zero.
    /// </summary>
    public abstract class DbTable<T> where T : DbTable<T>, new()
    {
        private static readonly FieldInfo[] Fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);

        /// <summary>Columns that identify a row for Update; the first is the key of Exists and GetModel.</summary>
        protected virtual string[] KeyColumns
        {
            get { return new[] { Fields[0].Name }; }
        }

        public bool Exists(object key)
        {
            return Find(ProjectDb.Table(ProjectDb.Load(), typeof(T)), new[] { KeyColumns[0] }, new[] { key }) != null;
        }

        /// <summary>Fills this object from the row whose key is key; false (and unchanged) when there is none.</summary>
        public bool GetModel(object key)
        {
            DataRow row = Find(ProjectDb.Table(ProjectDb.Load(), typeof(T)), new[] { KeyColumns[0] }, new[] { key });
            if (row != null)
            {
                Read(row);
            }
            return row != null;
        }

        /// <summary>A DataSet with one table: copies of the rows that match strWhere ("" = all rows).</summary>
        public DataSet GetList(string strWhere)
        {
            DataTable table = ProjectDb.Table(ProjectDb.Load(), typeof(T));
            DataTable result = table.Clone();
            foreach (DataRow row in table.Select(strWhere))
            {
                result.ImportRow(row);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(result);
            return ds;
        }

        public static List<T> GetList(DataSet ds)
        {
            return ToList<T>(ds.Tables[0]);
        }

        /// <summary>Writes this object to the row with the same key columns (added when missing) and saves.</summary>
        public void Update()
        {
            DataSet ds = ProjectDb.Load();
            DataTable table = ProjectDb.Table(ds, typeof(T));
            string[] keys = KeyColumns;
            DataRow row = Find(table, keys, keys.Select(k => typeof(T).GetField(k).GetValue(this)).ToArray());
            if (row == null)
            {
                row = table.NewRow();
                table.Rows.Add(row);
            }
            foreach (FieldInfo field in Fields.Where(f => table.Columns.Contains(f.Name)))
            {
                row[field.Name] = field.GetValue(this) ?? DBNull.Value;
            }
            ProjectDb.Save(ds);
        }

        /// <summary>Rows whose column equals value, as TRow objects.</summary>
        protected static List<TRow> Select<TRow>(string column, string value) where TRow : T, new()
        {
            return ToList<TRow>(new T().GetList(ProjectDb.Filter(column, value)).Tables[0]);
        }

        private static List<TRow> ToList<TRow>(DataTable table) where TRow : T, new()
        {
            List<TRow> list = new List<TRow>();
            foreach (DataRow row in table.Rows)
            {
                TRow item = new TRow();
                item.Read(row);
                list.Add(item);
            }
            return list;
        }

        private void Read(DataRow row)
        {
            foreach (FieldInfo field in Fields)
            {
                object value = row.Table.Columns.Contains(field.Name) ? row[field.Name] : DBNull.Value;
                Type type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                bool missing = value == DBNull.Value || (type != typeof(string) && value is string text && text.Trim().Length == 0);
                if (missing)
                {
                    field.SetValue(this, type == field.FieldType && type.IsValueType ? Activator.CreateInstance(type) : null);
                }
                else
                {
                    field.SetValue(this, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
            }
        }

        private static DataRow Find(DataTable table, string[] columns, object[] values)
        {
            foreach (DataRow row in table.Rows)
            {
                bool match = true;
                for (int i = 0; i < columns.Length && match; i++)
                {
                    match = Text(row[columns[i]]) == Text(values[i]);
                }
                if (match)
                {
                    return row;
                }
            }
            return null;
        }

        private static string Text(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
