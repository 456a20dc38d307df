/*
 * Holds one crawl task as a DataSet with two tables. DownloadUrls has one string column, Url,
 * holding the start addresses. DownloadUrlFilters holds typed rows of Id, IsWhite and KeyString,
 * which the main window splits into white and black key lists. The constructor builds both tables
 * in code, so an empty AppDB already has the schema that a task file is read into.
 */
using System;
using System.Data;

namespace ImageSearch.Datas
{
    /// <summary>
    /// 采集任务数据集：起始地址和地址过滤字符串
    /// </summary>
    public class AppDB : DataSet
    {
        public AppDB()
        {
            DataSetName = "AppDB";
            // A plain DataTable, so its rows are read by column name, as urlRow["Url"] in the main
            // window.
            DownloadUrls = new DataTable("DownloadUrls");
            DownloadUrls.Columns.Add("Url", typeof(string));
            Tables.Add(DownloadUrls);
            // The subclass is what makes this table's rows DownloadUrlFiltersRow and not plain
            // DataRow.
            DownloadUrlFilters = new DownloadUrlFiltersDataTable();
            Tables.Add(DownloadUrlFilters);
        }

        public DataTable DownloadUrls { get; private set; }

        public DownloadUrlFiltersDataTable DownloadUrlFilters { get; private set; }

        public class DownloadUrlFiltersDataTable : DataTable
        {
            public DownloadUrlFiltersDataTable() : base("DownloadUrlFilters")
            {
                Columns.Add("Id", typeof(Guid));
                Columns.Add("IsWhite", typeof(bool));
                Columns.Add("KeyString", typeof(string));
            }

            public DownloadUrlFiltersRow NewDownloadUrlFiltersRow()
            {
                return (DownloadUrlFiltersRow)NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(DownloadUrlFiltersRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes NewRow and rows loaded by ReadXml come out as
            /// DownloadUrlFiltersRow, so the cast in NewDownloadUrlFiltersRow and the main window's
            /// foreach cast both hold.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DownloadUrlFiltersRow(builder);
            }
        }

        public class DownloadUrlFiltersRow : DataRow
        {
            internal DownloadUrlFiltersRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// These getters cast the stored value, so a column still holding DBNull throws
            /// InvalidCastException; every column of a fresh NewRow holds DBNull until it is set.
            /// </summary>
            public Guid Id
            {
                get { return (Guid)this["Id"]; }
                set { this["Id"] = value; }
            }

            public bool IsWhite
            {
                get { return (bool)this["IsWhite"]; }
                set { this["IsWhite"] = value; }
            }

            public string KeyString
            {
                get { return (string)this["KeyString"]; }
                set { this["KeyString"] = value; }
            }
        }
    }
}
