/*
 * Builds PostgreSQL statement text from parts the caller has already prepared: a string array of
 * column fragments, a ready-made where clause and a data map that supplies the entity name and an
 * optional select template. The converters turn raw values into quoted literals for use inside
 * those fragments. Table names are wrapped in DelimiterStart and DelimiterEnd, except in Select,
 * which writes double quotes directly. Columns follows a positional convention: Columns[0] holds
 * the SET list or select list, Columns[1] the insert column names and Columns[2] the insert
 * values. UpSert is the only method that uses all three.
 */
using System;
using System.Text;
using System.Linq;


using Binarytree.Data.Mapping;
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;

namespace Binarytree.Data.Configuration {
    /// <summary>
    /// pgSQL 查询生成器
    /// </summary>
    public sealed class pgSQL_QueryBuilder:IQueryBuilder, IDisposable {


        /// <summary>
        /// Both delimiters default to the double quote, PostgreSQL's identifier quote, so a name
        /// such as Order becomes "Order" and keeps its case.
        /// </summary>
        public pgSQL_QueryBuilder() {
            DelimiterStart = "\"";
            DelimiterEnd = "\"";
        }

        /// <summary>
        /// 获取或设置起始分隔符
        /// </summary>
        public string DelimiterStart { get; set; }

        /// <summary>
        /// 获取或设置结束分隔符
        /// </summary>
        public string DelimiterEnd { get; set; }

        # region 释放内存
        /// <summary>
        /// The builder holds no resources, so Dispose does nothing; it exists so callers can create
        /// the builder in a using block.
        /// </summary>
        public void Dispose() {
            
        }
        #endregion

        # region 数据类型转换器
        /// <summary>
        /// 将日期时间格式转换为 pgSQL 支持的 yyyy/mm/dd hh:mm:ss 格式
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string ConvertToDate(object Value = null) {
            // The year is padded to four digits, but month, day, hour, minute and second are not,
            // so month 3 and minute 7 appear as "3" and "7" in the quoted result.
            DateTime Date=Convert.ToDateTime(Value);

            return new StringBuilder("")
                .Append("'" +Date.Year.ToString("0000")+"/")
                .Append(Date.Month.ToString() + "/" + Date.Day.ToString())
                .Append(" " + Date.Hour.ToString() + ":")
                .Append(Date.Minute.ToString() + ":" + Date.Second.ToString())
                .Append("'")
                .ToString();
        }

        /// <summary>
        /// 将 TimeSpan 类型转换为pgSQL支持的datetime类型
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string ConvertToDate_TimeSpan(object Value=null) {
            // The parsed duration's ticks are counted from 0001/01/01 midnight, so the input
            // "01:30:00" produces '1/1/1 1:30:0.0'. Value must not be null, because its ToString
            // is called.
            DateTime TimeSpanToDate=new DateTime(TimeSpan.Parse(Value.ToString()).Ticks);

            return new StringBuilder("'")
                .Append(TimeSpanToDate.Year.ToString() + "/" + TimeSpanToDate.Month.ToString())
                .Append("/" + TimeSpanToDate.Day.ToString()+" ")
                .Append(TimeSpanToDate.Hour.ToString() + ":" + TimeSpanToDate.Minute.ToString())
                .Append(":" + TimeSpanToDate.Second.ToString()+".")
                .Append(TimeSpanToDate.Millisecond.ToString() + "'")
                .ToString();
        }

        /// <summary>
        /// 将true或1转换为TRUE,其他转换为FALSE
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string ConvertToBoolean(object Value = null) {
            // "true" is matched in any case, but "1" must match exactly. Anything else, such as
            // "yes" or "0", gives FALSE. Value must not be null.
            if (Value.ToString().ToLower() == "true" || Value.ToString() == "1")
                return "TRUE";
            else
                return "FALSE";
        }
         
        /// <summary>
        /// 将Unicode或者char类型转换数据库支持的unicode字符串
        /// 例如存在单引号则替换为双单引号
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string ConvertToUnicode(object Value = null) {
            // Each single quote is doubled before the text is wrapped, so it's becomes 'it''s'.
            return new StringBuilder("'")
                .Append(Value.ToString().Replace("'","''"))
                .Append("'")
                .ToString();
        }
        #endregion

        #region 生成 SELECT 统计

        /// <summary>
        /// 生成select语句的统计方法
        /// </summary>
        /// <param name="DataMap">泛型数据映射器</param>
        /// <returns></returns>
        public string Select(string[] Columns,string Where,string[] OrderBy,IQueryExtender QueryExtender,IDataMap DataMap) {
            // pageIndex is one-based, so the offset is (page - 1) * size: page 3 with size 10
            // skips 20 rows.
            int pageIndex = (QueryExtender.pageIndex - 1) * QueryExtender.pageSize;

            // A non-empty "Select" template replaces the table name after FROM as raw text. Where
            // and OrderBy[0] are appended with no separator, so each must bring its own leading
            // space and keyword.
            if (DataMap.QueryTemplates.Count > 0 && DataMap.QueryTemplates["Select"].Length>0)
                return new StringBuilder("SELECT ")
                    .Append(Columns[0])
                    .Append(" FROM ")
                    .Append(DataMap.QueryTemplates["Select"])
                    .Append(Where)
                    .Append(OrderBy[0])
                    .Append(" LIMIT ")
                    .Append(QueryExtender.pageSize)
                    .Append(" OFFSET ")
                    .Append(pageIndex)
                    .ToString();
            else
                return new StringBuilder("SELECT ")
                    .Append(Columns[0])
                    .Append(" FROM ")
                    .Append("\"" + DataMap.EntityName + "\"")
                    .Append(Where)
                    .Append(OrderBy[0])
                    .Append(" LIMIT ")
                    .Append(QueryExtender.pageSize)
                    .Append(" OFFSET ")
                    .Append(pageIndex)
                    .ToString();
        }
        #endregion

        #region 生成 UpSert 统计
        /// <summary>
        /// 生成UpSert语句的统计方法
        /// </summary>
        /// <param name="DataMap">泛型数据映射器</param>
        /// <returns></returns>
        public string UpSert(string[] Columns,string Where, IDataMap DataMap) {
            // The quoted table name is built once because the update and the insert both name it.
            string TableName = DelimiterStart + DataMap.EntityName + DelimiterEnd;

            // The CTE runs the UPDATE first. The INSERT selects Columns[2] only when the update
            // returned no row, and the final UNION ALL returns whichever row was written.
            return new StringBuilder("WITH update_outcome AS ")
                .Append("(UPDATE ")
                .Append(TableName)
                .Append(" SET ")
                .Append(Columns[0])
                .Append(' ')
                .Append(Where)
                .Append(" RETURNING *)")
                .Append(",insert_outcome AS ( INSERT INTO ")
                .Append(TableName)
                .Append(" (")
                .Append(Columns[1])
                .Append(") ")
                .Append("SELECT ").Append(Columns[2])
                .Append(" WHERE NOT EXISTS (SELECT 1 FROM update_outcome LIMIT 1) RETURNING *)")
                .Append(" SELECT * FROM update_outcome UNION ALL SELECT * FROM insert_outcome;")
                .ToString();
        }
        #endregion

        #region 生成 Insert 统计
        /// <summary>
        /// 生成Insert语句的统计方法
        /// </summary>
        /// <param name="DataMap">泛型数据映射器</param>
        /// <returns></returns>
        public string Insert(string[] Columns,string Where, IDataMap DataMap) {
            // Where is not used here. RETURNING * gives the caller the inserted row, including
            // defaults generated by the database.
            return new StringBuilder("INSERT INTO ")
                .Append(DelimiterStart)
                .Append(DataMap.EntityName)
                .Append(DelimiterEnd)
                .Append(" (")
                .Append(Columns[1])
                .Append(" ) VALUES (")
                .Append(Columns[2])
                .Append(") RETURNING *;")
                .ToString();
        }
        #endregion

        #region 生成 Update 统计
        /// <summary>
        /// 生成Update语句的统计方法
        /// </summary>
        /// <param name="DataMap">泛型数据映射器</param>
        /// <returns></returns>
        public string Update(string[] Columns,string Where,IDataMap DataMap) {           
            // Where follows the SET list directly, so it must start with a space. UpSert and
            // Delete add that space themselves.
            return new StringBuilder("UPDATE ")
                .Append(DelimiterStart)
                .Append(DataMap.EntityName)
                .Append(DelimiterEnd)
                .Append(" SET ")
                .Append(Columns[0])
                .Append(Where)
                .Append(" RETURNING *;")
                .ToString();
        }
        #endregion

        #region 生成 Delete 统计
        /// <summary>
        /// 生成Delete语句的统计方法
        /// </summary>
        /// <param name="DataMap">泛型数据映射器</param>
        /// <returns></returns>
        public string Delete(string Where,IDataMap DataMap) {
            // An empty or null where clause is rejected, so this method never emits a DELETE
            // without a condition.
            if(string.IsNullOrEmpty(Where))
                throw new Exception("pgSQL:Delete(String[] Where,IDataMap DataMap).WhereParameterIsNull");

            // Where is placed after a single space and must contain the WHERE keyword itself.
            return new StringBuilder("DELETE FROM ")
                .Append(DelimiterStart)
                .Append(DataMap.EntityName)
                .Append(DelimiterEnd)
                .Append(' ')
                .Append(Where)
                .Append(" ;")
                .ToString();
        }

        #endregion
    }
}
