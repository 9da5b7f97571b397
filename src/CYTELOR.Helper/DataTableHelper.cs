/*
 * Converts between DataTable objects and comma-separated text files through the shared Instance.
 * WriteDatatableToCsv writes an optional header line of column names, then one line per row,
 * joining the text form of each value with a comma. ReadDatatableFromCsv parses such a file back
 * into a table whose columns are all typed string, naming them from the header line or by column
 * position. The two methods share only the delimiter constant, so a round trip returns values as
 * text rather than in their original types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CYTELOR.Helper
{
    /// <summary>
    /// 数据表管理类
    /// </summary>
    public class DataTableHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类对象的单例
        /// </summary>
        public static DataTableHelper Instance;

        /// <summary>
        /// 类构造函数 
        /// </summary>
        static DataTableHelper()
        {
            Instance = new DataTableHelper();
        }
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private DataTableHelper()
        {
        }

        #endregion

        #region 字典常量区

        /// <summary>
        /// CSV使用的分隔符
        /// </summary>
        private const string CSV_DELIMITER = ",";

        #endregion

        #region 公共方法

        /// <summary>
        /// Turns a cell value into its text with ToString, so a DBNull cell becomes an empty field.
        /// </summary>
        private string EscapeCSVCharter(object value)
        {
            return value.ToString();
        }

        /// <summary>
        /// 将数据表存储在Csv文件中
        /// </summary>
        /// <param name="csvFile">存储的Csv表文件</param>
        /// <param name="saveTitle">是否保存表结构头</param>
        /// <param name="dataTable">数据表对象</param>
        public void WriteDatatableToCsv(string csvFile, bool saveTitle, DataTable dataTable)
        {
            //参数检查
            if (string.IsNullOrEmpty(csvFile)) throw new ArgumentNullException("csvFile");
            if (dataTable == null) throw new ArgumentNullException("dataTable");

            // FileMode.Create truncates an existing file, so previous content is replaced rather
            // than appended.
            using (var fs = new FileStream(csvFile, FileMode.Create))
            {
                using (var sw = new StreamWriter(fs))
                {
                    //表头结构
                    if (saveTitle == true)
                    {
                        var titles = new List<string>();
                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            var title = dc.ColumnName;
                            titles.Add(EscapeCSVCharter(title));
                        }
                        sw.WriteLine(string.Join(CSV_DELIMITER, titles));
                    }
                    //表内容数据
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        var recordItems = new List<string>();
                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            var recordItem = dr[dc];
                            // Values are read in column order, so every data line has as many
                            // fields as the table has columns.
                            recordItems.Add(EscapeCSVCharter(recordItem));
                        }
                        sw.WriteLine(string.Join(CSV_DELIMITER, recordItems));
                    }
                }
            }
        }

        /// <summary>
        /// 从Csv文件中读取数据表
        /// </summary>
        /// <param name="csvFile">Csv表文件</param>
        /// <param name="readTitle">是否存在表结构头</param>
        /// <param name="dataTable">数据表对象</param>
        public void ReadDatatableFromCsv(string csvFile, bool readTitle, out DataTable dataTable)
        {
            dataTable = new DataTable();
            //参数检查
            if (string.IsNullOrEmpty(csvFile)) throw new ArgumentNullException("csvFile");
            if (!File.Exists(csvFile)) throw new FileNotFoundException(string.Empty, csvFile);

            // Split takes a single char, so only the first character of the delimiter string is
            // used, and each line is broken at every comma character.
            var splitChar = CSV_DELIMITER[0];
            using (var fs = new FileStream(csvFile, FileMode.Open))
            {
                using (var sr = new StreamReader(fs))
                {
                    //表头结构
                    if (readTitle == true)
                    {
                        var title = sr.ReadLine();
                        // An empty file returns the empty DataTable already assigned to the out
                        // parameter, so the caller never receives null.
                        if (title == null) { return; }
                        var dcs = title.Split(splitChar);
                        // Each header field becomes a string column. A repeated name makes
                        // Columns.Add throw DuplicateNameException.
                        foreach (var dc in dcs) { dataTable.Columns.Add(dc, typeof(string)); }
                    }
                    //表头填充
                    else
                    {
                        var firstRecordItemLine = sr.ReadLine();
                        if (firstRecordItemLine == null) { return; }
                        var firstRecordItems = firstRecordItemLine.Split(splitChar);
                        for (int index = 0; index < firstRecordItems.Length; index++)
                        {
                            // Without a header, columns are named by position. A first line
                            // "a,b,c" gives columns "0", "1" and "2", and that line is itself
                            // stored as the first row.
                            dataTable.Columns.Add(index.ToString(), typeof(string));
                        }
                        dataTable.Rows.Add(firstRecordItems);
                    }
                    //表数据
                    dataTable.BeginLoadData();
                    while (true)
                    {
                        //退出数据读取的时机：数据末端、遇到空行
                        if (sr.EndOfStream) { break; }
                        var recordItemsLine = sr.ReadLine();
                        // Reading stops at the first empty line, so any lines after a blank one
                        // are ignored.
                        if (string.IsNullOrEmpty(recordItemsLine)) { break; }
                        //数据添加
                        var recordItems = recordItemsLine.Split(splitChar);
                        // With false the rows stay in the Added state. A line with more fields
                        // than there are columns makes LoadDataRow throw, while a shorter line
                        // leaves the remaining columns DBNull.
                        dataTable.LoadDataRow(recordItems, false);
                    }
                    dataTable.EndLoadData();
                }
            }
        }
        #endregion
    }
}
