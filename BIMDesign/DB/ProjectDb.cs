/*
 * Gives every DbTable row its storage: the whole project is one XML file named by the EBD_PROJECT
 * environment variable, read into a new DataSet by Load and written back whole by Save. Table
 * finds or creates the table named after a row type, and Filter builds the Select expressions
 * callers pass to GetList. Changes persist only when the same DataSet that was loaded is passed to
 * Save.
 */
using System;
using System.Data;
using System.Reflection;

namespace milavan.BIMDesign.DB
{
    internal static class ProjectDb
    {
        public static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("EBD_PROJECT"); }
        }

        public static DataSet Load()
        {
            DataSet ds = new DataSet("EBDProject");
            ds.ReadXml(FilePath);
            return ds;
        }

        public static void Save(DataSet ds)
        {
            // Writing the schema keeps column types, so numeric columns come back typed rather
            // than as text on the next Load.
            ds.WriteXml(FilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>The table named as rowType, added with one column per public field when missing.</summary>
        public static DataTable Table(DataSet ds, Type rowType)
        {
            DataTable table = ds.Tables[rowType.Name];
            if (table == null)
            {
                // A table added here exists only in this DataSet until the caller saves it.
                table = ds.Tables.Add(rowType.Name);
                foreach (FieldInfo field in rowType.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // A DataColumn cannot hold a Nullable type, so an int? field such as is_main
                    // becomes an Int32 column with DBNull for empty cells.
                    table.Columns.Add(field.Name, Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType);
                }
            }
            return table;
        }

        /// <summary>Filter expression "column = 'value'" with the value's quotes doubled.</summary>
        public static string Filter(string column, string value)
        {
            // For example, Filter("rail_point_code", "A'1") gives rail_point_code = 'A''1'; a null
            // value becomes ''.
            return column + " = '" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
