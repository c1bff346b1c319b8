/*
 * Turns entity types and their property maps into SQL text for select, insert, update, upsert and
 * delete statements. GetMapper finds or creates the IDataMap for an entity type and caches it.
 * ColumnBuilder, WhereBuilder and OrderBuilder read that map's property flags and the entity's
 * current values to produce column lists, WHERE and ORDER BY fragments. The Select, Insert,
 * Update, UpSert and Delete methods combine those fragments, and for every case except plain
 * select and the delete guard they hand the final statement shape to the dialect object chosen in
 * the constructor. AssignData and DefaultData go the other way, copying result columns or computed
 * automatic values into an entity through generated setters.
 */
using Binarytree.Data.Configuration.Helpers;
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;
using Binarytree.Data.Mapping;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Binarytree.Data.Configuration
{
    public class QueryBuilder : IDisposable
    {
        public void Dispose()
        {
        }

        /// <summary>
        /// en-US is used for every number and date conversion so a decimal always prints with a '.'
        /// separator, whatever the thread culture is.
        /// </summary>
        static CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
        /// <summary>
        /// Per-instance cache of mappers keyed by entity type; GetMapper fills it on first use of
        /// each type.
        /// </summary>
        private readonly ConcurrentDictionary<Type, IDataMap> _CacheMappings = new ConcurrentDictionary<Type, IDataMap>();
        /// <summary>
        /// Dialect object that supplies identifier delimiters, literal conversions and the final
        /// statement layout; every builder method reads it.
        /// </summary>
        IQueryBuilder Builder = null;
        /// <summary>
        /// Only the PostgreSQL case assigns Builder; for any other value it keeps its initial null.
        /// </summary>
        public QueryBuilder(dbType databaseType)
        {
            switch (databaseType)
            {
                case dbType.PostgreSQL:
                    Builder = new pgSQL_QueryBuilder();
                    break;
                case dbType.MsSql:
                    break;
                default:
                    break;
            }
        }
        #region Miscellaneous
        /// <summary>
        /// Maps the enum to a word and resolves it through the string overload, so both overloads
        /// give the same SQL text; Like, Contain and StartWith all yield "like", and an unlisted
        /// value yields "=".
        /// </summary>
        public string GetOperatorString(Operator mark)
        {
            switch (mark)
            {
                case Operator.Equal:
                    return GetOperatorString("Equal");
                case Operator.Greater:
                    return GetOperatorString("Greater");
                case Operator.GreaterOrEqual:
                    return GetOperatorString("GreaterOrEqual");
                case Operator.Less:
                    return GetOperatorString("Smaller");
                case Operator.LessOrEqual:
                    return GetOperatorString("SmallerOrEqual");
                case Operator.Different:
                    return GetOperatorString("Different");
                case Operator.Like:
                case Operator.Contain:
                case Operator.StartWith:
                    return GetOperatorString("Like");
                case Operator.In:
                    return GetOperatorString("IN");
                case Operator.NotIn:
                    return GetOperatorString("NOTIN");
                case Operator.Is:
                    return GetOperatorString("IS");
                default:
                    return GetOperatorString("=");
            }
        }
        /// <summary>
        /// Matching ignores case through ToLower, so "GreaterOrEqual", "&gt;=" and "=&gt;" all give
        /// "&gt;="; an unrecognised mark such as "ilike" is returned unchanged and goes into the
        /// SQL as written.
        /// </summary>
        public string GetOperatorString(string mark)
        {
            switch (mark.ToLower())
            {
                case "=":
                case "equal":
                case "equals":
                    return "=";
                case ">":
                case "greater":
                    return ">";
                case ">=":
                case "=>":
                case "greaterorequal":
                case "greaterthanorequal":
                case "greaterequal":
                    return ">=";
                case "<":
                case "less":
                    return "<";
                case "<=":
                case "=<":
                case "lessorequal":
                case "lessthanorequal":
                case "lessequal":
                    return "<=";
                case "smaller":
                    return "<";
                case "smallerorequal":
                    return "<=";
                case "different":
                case "notequal":
                case "!equal":
                case "<>":
                case "!=":
                    return "!=";
                case "like":
                    return "like";
                case "in":
                    return "IN";
                case "not in":
                case "notin":
                    return "NOT IN";
                case "is":
                    return "IS";
                case "isnot":
                case "is not":
                    return "IS NOT ";
                default:
                    return mark;
            }
        }
        /// <summary>
        /// Parses the same spellings back to the enum; any text not listed, for example "contains",
        /// falls to Operator.Equal rather than failing.
        /// </summary>
        public Operator GetOperator(string mark)
        {
            switch (mark.ToLower())
            {
                case "=":
                    return Operator.Equal;
                case ">":
                    return Operator.Greater;
                case ">=":
                case "=>":
                    return Operator.GreaterOrEqual;
                case "<":
                case "less":
                    return Operator.Less;
                case "<=":
                case "=<":
                case "lessorequal":
                case "lessthanorequal":
                case "lessequal":
                    return Operator.LessOrEqual;
                case "<>":
                    return Operator.Different;
                case "!=":
                    return Operator.Different;
                case "equal":
                    return Operator.Equal;
                case "equals":
                    return Operator.Equal;
                case "greater":
                    return Operator.Greater;
                case "greaterorequal":
                case "greaterthanorequal":
                    return Operator.GreaterOrEqual;
                case "greaterequal":
                    return Operator.GreaterOrEqual;
                case "smaller":
                    return Operator.Less;
                case "smallerorequal":
                    return Operator.LessOrEqual;
                case "smallerequal":
                    return Operator.LessOrEqual;
                case "different":
                    return Operator.Different;
                case "notequal":
                    return Operator.Different;
                case "!equal":
                    return Operator.Different;
                case "like":
                    return Operator.Like;
                case "in":
                    return Operator.In;
                case "not in":
                case "notin":
                    return Operator.NotIn;
                case "is":
                    return Operator.Is;

                default:
                    return Operator.Equal;
            }

        }
        #endregion
        #region Core Builder Functions
        /// <summary>
        /// On a cache miss, scans the entity type's assembly for a class that implements both
        /// IDataMap and IDataMap&lt;&gt; with a public parameterless constructor and a generic
        /// argument whose simple Name equals the entity's Name; the namespace is not compared. The
        /// first such class wins; with none, EntityAutoMap&lt;&gt; closed over the entity type is
        /// used. For a Customer entity, a CustomerMap implementing IDataMap&lt;Customer&gt; in the
        /// same assembly would be chosen. Two threads missing at once may each build a mapper, and
        /// the later indexer write replaces the earlier one.
        /// </summary>
        public IDataMap GetMapper(Type Type)
        {
            if (_CacheMappings.TryGetValue(Type, out var mapper))
            {
                return mapper;
            }
            else
            {
                // GetInterface with the generic definition's FullName finds the constructed
                // IDataMap<X> the type implements, from which the entity argument X is read.
                var mapperType =
                        Type.Assembly.GetTypes()
                            .Select(t=> new { t=t, interfaceType= t.GetInterface(typeof(IDataMap<>).FullName) })
                            .Where(c => c.t.GetInterfaces().Contains(typeof(IDataMap)) && c.interfaceType != null 
                                && c.t.GetConstructor(Type.EmptyTypes) != null  
                                && c.interfaceType.GetGenericArguments()[0].Name == Type.Name)
                            .Select(c =>c.t)
                            .FirstOrDefault() ?? typeof(EntityAutoMap<>).MakeGenericType(Type);

                mapper = (Activator.CreateInstance(mapperType) as IDataMap);
                _CacheMappings[Type] = mapper;

                return mapper;
            }
        }
        public IDataMap GetMapper<T>()
        {
            return GetMapper(typeof(T));
        }
        /// <summary>
        /// Writes each byte as two lowercase hex digits, so { 0x0A, 0xFF } becomes "0aff"; the
        /// builder is sized to exactly twice the byte count.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            StringBuilder hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();

        }
        /// <summary>
        /// Produces the SQL literal for one property value, or null to tell callers to leave the
        /// column out. A null value becomes the literal "null" only for Nullable&lt;T&gt;
        /// properties; a null string, which is not Nullable&lt;T&gt;, returns null and is dropped.
        /// Types not listed below, such as enums or short?, also return null.
        /// </summary>
        private string ColumnValue(IDataProperty prop, object Value = null)
        {
            if (Value == null)
            {
                if (IsPropertyNullable(prop.PropertyType))
                    return "null";
                else
                    return null;
            }
            else
            {
                Type propType = prop.PropertyType;

                if (propType == typeof(string) || propType == typeof(char) || propType == typeof(Guid))
                {
                    // Text-like values go through the dialect's Unicode literal conversion.
                    return Builder.ConvertToUnicode(Value);
                }
                else if (propType == typeof(int) || propType == typeof(int?) || propType == typeof(decimal) || propType == typeof(decimal?))
                {
                    // Integers and decimals are written as quoted invariant text, so 42 becomes
                    // '42' and 3.50m becomes '3.50'.
                    return "'" + Convert.ToDecimal(Value, culture).ToString("G", culture) + "'";
                }
                else if (propType == typeof(bool) || propType == typeof(bool?))
                {
                    return Builder.ConvertToBoolean(Value);
                }
                else if (propType == typeof(DateTime) || propType == typeof(DateTime?))
                {
                    return Builder.ConvertToDate(Value);
                }
                else if (propType == typeof(short) || propType == typeof(ushort) || propType == typeof(uint) || propType == typeof(long) || propType == typeof(ulong) || propType == typeof(float) || propType == typeof(double))
                {
                    // Other numeric types take the same decimal path; a double 0.1 converts to
                    // decimal 0.1 and is written as '0.1'.
                    return "'" + Convert.ToDecimal(Value, culture).ToString("G", culture) + "'";
                }
                else if (propType == typeof(TimeSpan))
                {
                    return Builder.ConvertToDate_TimeSpan(Value);
                }
                else if (propType == typeof(byte[]))
                {
                    // Binary data is sent as hex text inside a decode(..., 'hex') call, which
                    // turns it back into bytes on the server.
                    return string.Format("(decode('{0}', 'hex'))", ByteArrayToString(Value as byte[]));
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Builds one parenthesised condition for a property, using the operator stored in its
        /// "FilterCase" command flag.
        /// </summary>
        public string FilterConstruct(IDataProperty prop, object Value)
        {
            string Column = Builder.DelimiterStart + prop.ColumnName + Builder.DelimiterEnd;
            Operator Operation = (Operator)prop.CommandFlags["FilterCase"];
            if (prop.PropertyType == typeof(string))
            {
                // string comparisons ignore case: the column and the value are both lowered
                Column = "lower(" + Column + ")";
                // Non-string values are left as they are so the later branches can still format
                // them.
                Value = (Value as string)?.ToLowerInvariant() ?? Value;
            }
            string Filter;
            // A null value never compares with =; Equal and Is give IS NULL and every other
            // operator gives IS NOT NULL.
            if (Value == null)
            {
                if (Operation == Operator.Equal || Operation == Operator.Is)
                {
                    Filter = "(" + Column + " IS NULL)";
                }
                else
                {
                    Filter = "(" + Column + " IS NOT NULL)";
                }
            }

            else if (Operation == Operator.In || Operation == Operator.NotIn)
            {

                List<string> list = new List<string>();

                // Strings are checked before IEnumerable because a string is itself enumerable;
                // "a,b" splits into 'a' and 'b', and spaces after commas are kept, so "a, b" gives
                // 'a' and ' b'.
                if (Value is String)
                {
                    foreach (string s in Value.ToString().Split(','))
                    {
                        // Embedded single quotes are doubled so each item stays one SQL string
                        // literal.
                        list.Add("'" + s.Replace("'", "''") + "'");
                    }
                }
                else if (Value is IEnumerable)
                {
                    foreach (object s in ((IEnumerable)Value))
                    {
                        list.Add("'" + s.ToString().Replace("'", "''") + "'");
                    }
                }
                else
                {
                    list.Add("'" + Value.ToString().Replace("'", "''") + "'");
                }

                // Joins the quoted items with ", ", so the list above becomes 'a', 'b' and the
                // filter becomes (col IN ('a', 'b')).
                string IN = list.Aggregate(new StringBuilder(), (sb, s) => sb.Append((sb.Length > 0 ? ", " : string.Empty) + s), sb => sb.ToString());

                Filter = string.Format("({0} {1}IN ({2}))", Column, (Operation == Operator.NotIn ? "NOT " : string.Empty), IN);



            }
            else
            {

                // StartWith adds only a trailing % for a prefix match; Like and Contain both wrap
                // the value in % on each side, so they behave the same here.
                if (Operation == Operator.Like || Operation == Operator.StartWith || Operation == Operator.Contain)
                {
                    if (Operation == Operator.StartWith)
                        Filter = new StringBuilder("(" + Column).Append(" LIKE lower(N'").Append(Value.ToString().Replace("'", "''")).Append("%'))").ToString();
                    else
                        Filter = new StringBuilder("(" + Column).Append(" LIKE lower(N'%").Append(Value.ToString().Replace("'", "''")).Append("%'))").ToString();
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    // Only the calendar day is kept, so a value of 14:30 on some day becomes
                    // midnight of that day.
                    DateTime date = Convert.ToDateTime(Value, culture).Date;
                    // For LessOrEqual the bound moves to 23:59:59 of the same day so the whole day
                    // is included; other operators compare against midnight.
                    if (Operation == Operator.LessOrEqual)
                        date = date.AddDays(1).AddSeconds(-1);
                    Filter = new StringBuilder("(" + Column + " ").Append(GetOperatorString(Operation) + " ").Append(ColumnValue(prop, date)).Append(')').ToString();
                }
                else
                {
                    Filter = new StringBuilder("(" + Column + " ").Append(GetOperatorString(Operation) + " ").Append(ColumnValue(prop, Value) + ")").ToString();
                }
            }

            return Filter;
        }
        /// <summary>
        /// Returns three parallel fragments. For Select they are quoted column-and-alias pairs, the
        /// aliases alone, and the column names alone. For every other command they are col=value
        /// assignments, the column names, and the values, in the same order.
        /// </summary>
        private string[] ColumnBuilder(IDataMap Mapper, dbCommandType CommandType, dynamic Data = null)
        {
            string[] resultado = new string[] { "", "", "" };
            StringBuilder columns = new StringBuilder();
            StringBuilder columnsName = new StringBuilder();
            StringBuilder columnsValue = new StringBuilder();
            string val = string.Empty;
            object valueTyped = null;
            dynamic property = null;
            switch (CommandType)
            {
                case dbCommandType.Select:
                    #region
                    // Ignored properties never appear in any fragment.
                    foreach (DataProperty c in Mapper.Properties.Where(p => (bool)p.Flags[PropertyFlags.isIgnored] == false))
                    {
                        columns.Append(" ").Append(Builder.DelimiterStart).Append(c.ColumnName).Append(Builder.DelimiterEnd).Append(" ").Append(Builder.DelimiterStart).Append(c.Name).Append(Builder.DelimiterEnd).Append(" ,");
                        columnsName.Append(" ").Append(Builder.DelimiterStart).Append(c.Name).Append(Builder.DelimiterEnd).Append(" ,");
                        columnsValue.Append(" ").Append(Builder.DelimiterStart).Append(c.ColumnName).Append(Builder.DelimiterEnd).Append(" ,");
                    }
                    #endregion
                    break;

                default:
                    #region Default
                    foreach (DataProperty c in Mapper.Properties.Where(p => (bool)p.Flags[PropertyFlags.isIgnored] == false))
                    {
                        // A property is written when it is not read-only, or when its "ReadOnly"
                        // flag names a specific command other than the one being built; a column
                        // read-only only on Insert is skipped for Insert but written for Update.
                        if ((bool)c.Flags[PropertyFlags.isReadOnly] == false || ((dbCommandType)c.CommandFlags["ReadOnly"] != dbCommandType.None && (dbCommandType)c.CommandFlags["ReadOnly"] != CommandType))
                        {
                            //Columna Value
                            valueTyped = null;
                            if (Data != null)
                            {
                                // The value is read by property name through reflection; if Data
                                // has no such property the value stays null.
                                property = Data.GetType().GetProperty(c.Name);
                                if (property != null)
                                {
                                    valueTyped = property.GetValue(Data, null);
                                }
                            }
                            val = ColumnValue(c, valueTyped);
                            // A null literal from ColumnValue removes the column from all three
                            // fragments, keeping their positions aligned.
                            if (!(val == null))
                            {
                                columns.Append(" ").Append(Builder.DelimiterStart).Append(c.ColumnName).Append(Builder.DelimiterEnd).Append("=").Append(val).Append(" ,");
                                columnsName.Append(" ").Append(Builder.DelimiterStart).Append(c.ColumnName).Append(Builder.DelimiterEnd).Append(" ,");
                                columnsValue.Append(" ").Append(val).Append(" ,");
                            }
                        }
                    }
                    break;
                #endregion
            }
            // Each entry ends with " ,", so dropping the last character removes the comma and
            // leaves a trailing space; an empty fragment becomes " * ".
            if (columns.Length > 0)
                resultado[0] = columns.ToString().Substring(0, columns.Length - 1);
            else
                resultado[0] = " * "; //default select all columns
            if (columnsName.Length > 0)
                resultado[1] = columnsName.ToString().Substring(0, columnsName.Length - 1);
            else
                resultado[1] = " * "; //default select all columns
            if (columnsValue.Length > 0)
                resultado[2] = columnsValue.ToString().Substring(0, columnsValue.Length - 1);
            else
                resultado[2] = " * "; //default select all columns
            return resultado;
        }
        /// <summary>
        /// Returns an ORDER BY clause by column names in the first slot and by property names in
        /// the second, for use against the aliases produced by ColumnBuilder. A caller-supplied
        /// Sort string is placed first in both, unchanged.
        /// </summary>
        private string[] OrderBuilder(IDataMap Mapper, string Sort = null)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbNames = new StringBuilder();
            string[] resultado = new string[] { "", "" };
            if (Sort != null)
                if (Sort.Length > 0)
                {
                    sb.Append(Sort).Append(" ,");
                    sbNames.Append(Sort).Append(" ,");
                }
            // Properties flagged isSort add their direction; one whose "Sort" flag is neither ASC
            // nor DESC adds nothing.
            foreach (DataProperty p in Mapper.Properties.Where(p => (bool)p.Flags[PropertyFlags.isSort] == true))
            {
                if ((dbSortDirection)p.CommandFlags["Sort"] == dbSortDirection.DESC)
                {
                    sb.Append(" ").Append(Builder.DelimiterStart).Append(p.ColumnName).Append(Builder.DelimiterEnd).Append(" DESC ,");
                    sbNames.Append(" ").Append(Builder.DelimiterStart).Append(p.Name).Append(Builder.DelimiterEnd).Append(" DESC ,");
                }
                else if ((dbSortDirection)p.CommandFlags["Sort"] == dbSortDirection.ASC)
                {
                    sb.Append(" ").Append(Builder.DelimiterStart).Append(p.ColumnName).Append(Builder.DelimiterEnd).Append(" ASC ,");
                    sbNames.Append(" ").Append(Builder.DelimiterStart).Append(p.Name).Append(Builder.DelimiterEnd).Append(" ASC ,");
                }
            }
            resultado[0] = sb.ToString();
            resultado[1] = sbNames.ToString();
            if (resultado[0].Length > 0)
            {
                // Every entry ends with " ,", so cutting two characters removes both; a lone Sort
                // of "Name" becomes "Name" and an entry ending " DESC ," ends " DESC".
                resultado[0] = resultado[0].Substring(0, resultado[0].Length - 2); //remove the comma at the end
            }
            if (resultado[1].Length > 0)
            {
                resultado[1] = resultado[1].Substring(0, resultado[1].Length - 2); //remove the comma at the end
            }
            if (resultado[0].Trim().Length > 0)
            {
                resultado[0] = " Order by " + resultado[0];
            }
            if (resultado[1].Trim().Length > 0)
            {
                resultado[1] = " Order by " + resultado[1];
            }
            return resultado;
        }
        /// <summary>
        /// Joins the caller's condition, a null test for each isFilter property and, when Data is
        /// given, key=value for each isKey property, all with AND.
        /// </summary>
        private string WhereBuilder(IDataMap Mapper, dynamic Data, string Where = "")
        {
            StringBuilder WhereBuilder = new StringBuilder("");
            if (Where.Length > 0)
                WhereBuilder.Append(Where + " AND ");
            object tmpValue = null;
            string val = "";
            dynamic property = null;
            foreach (DataProperty p in Mapper.Properties.Where(p => (bool)p.Flags[PropertyFlags.isFilter] == true || (bool)p.Flags[PropertyFlags.isKey] == true))
            {
                // FilterConstruct is called with a null value here, so each filter property always
                // gives IS NULL or IS NOT NULL according to its FilterCase.
                if ((bool)p.Flags[PropertyFlags.isFilter] == true)
                    WhereBuilder.Append(FilterConstruct(p, null)).Append(" AND ");

                if (Data != null && (bool)p.Flags[PropertyFlags.isKey] == true)
                {
                    tmpValue = null;
                    property = Data.GetType().GetProperty(p.Name);
                    if (property != null)
                    {
                        tmpValue = property.GetValue(Data, null);
                    }
                    val = ColumnValue(p, tmpValue);
                    // A key whose literal is null is left out; with Where "x > 1" and an int key
                    // of 5 the result is " Where x > 1 AND <key>='5'".
                    if (val != null)
                        WhereBuilder.Append(Builder.DelimiterStart + p.ColumnName + Builder.DelimiterEnd).Append("=" + val + " AND ");
                }
            }
            // Every appended part ends with " AND ", so five characters are cut before the clause
            // keyword is added; empty input returns an empty string.
            Where = WhereBuilder.ToString();
            if (Where.Trim().Length > 0)
                Where = Where.Substring(0, Where.Length - 5); //remove the last AND
            if (Where.Trim().Length > 0)
                Where = " Where " + Where;
            return Where;
        }

        /// <summary>
        /// Decides whether an automatic value may be written for this command. A non-read-only
        /// property is editable unless ignored. A read-only property whose "ReadOnly" flag is None
        /// or equals this command is editable only if the extender stored under that flag's name
        /// exists and returns true for the value; None has no such extender and so gives false.
        /// </summary>
        internal bool Editable(DataProperty prop, dbCommandType CommandType, object Value)
        {
            bool resultado = ((bool)prop.Flags[PropertyFlags.isIgnored] == false);
            if ((bool)prop.Flags[PropertyFlags.isReadOnly] == true)
            {
                if ((dbCommandType)prop.CommandFlags["ReadOnly"] == dbCommandType.None || (dbCommandType)prop.CommandFlags["ReadOnly"] == CommandType)
                {
                    IValueExtender valor = null;
                    switch ((dbCommandType)prop.CommandFlags["ReadOnly"])
                    {
                        case dbCommandType.Always:
                            valor = (IValueExtender)prop.CommandFlags["Always"];
                            break;
                        case dbCommandType.Insert:
                            valor = (IValueExtender)prop.CommandFlags["Insert"];
                            break;
                        case dbCommandType.Update:
                            valor = (IValueExtender)prop.CommandFlags["Update"];
                            break;
                        default:
                            valor = null;
                            break;
                    }
                    resultado = (valor != null);
                    if (resultado)
                        resultado = (bool)valor.ReturnValue(Value);
                }
            }
            return resultado;
        }

        /// <summary>
        /// Only Nullable&lt;T&gt; counts; reference types such as string give false.
        /// </summary>
        private bool IsPropertyNullable(Type propType)
        {
            return propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
        #endregion

        #region Base Builder Functions
        /// <summary>
        /// Copies each mapped column whose result value is not null into the entity property of the
        /// same Name, through a setter generated by FastInvoke; null columns leave the property as
        /// it was.
        /// </summary>
        internal T AssignData<T>(dynamic Data, IDictionary<string, object> Result)
        {
            dynamic setter;
            foreach (DataProperty prop in this.GetMapper<T>().Properties.Where(p => Result[p.ColumnName] != null))//obtengo las columnas
            {
                setter = FastInvoke.BuildUntypedSetter<T>(Data.GetType().GetProperty(prop.Name));
                setter(Data, Result[prop.ColumnName]);
            }
            return (T)Data;
        }
        /// <summary>
        /// Recomputes isAuto properties from their current values before a write.
        /// </summary>
        internal T DefaultData<T>(dynamic Data, dbCommandType CommandType)
        {
            object value;
            IValueExtender transformar;
            IValueExtender restriccion;
            dynamic propertyInfo;
            dynamic getter;
            dynamic setter;
            foreach (DataProperty prop in this.GetMapper<T>().Properties.Where(p => (bool)p.Flags[PropertyFlags.isAuto] == true))
            {
                value = null;
                propertyInfo = Data.GetType().GetProperty(prop.Name);
                getter = FastInvoke.BuildUntypedGetter<T>(propertyInfo);
                setter = FastInvoke.BuildUntypedSetter<T>(propertyInfo);
                if (propertyInfo != null)
                    value = getter(Data);
                if (this.Editable(prop, CommandType, value))
                {
                    transformar = (IValueExtender)prop.CommandFlags["AutoValue"];
                    restriccion = (IValueExtender)prop.CommandFlags["AutoCase"];

                    // With an "AutoCase" condition the "AutoValue" transform runs only when the
                    // condition returns true; without one the transform always runs, and the
                    // result is written back even if unchanged.
                    if (restriccion != null)
                        if ((bool)restriccion.ReturnValue(value))
                            value = transformar.ReturnValue(value);
                    if (restriccion == null)
                        value = transformar.ReturnValue(value);
                    setter(Data, value);
                }
            }
            return (T)Data;
        }
        #endregion

        #region SQL Builder
        /// <summary>
        /// Builds a select with no entity data, so WhereBuilder adds no key conditions, only the
        /// caller's Where and the filter-property null tests.
        /// </summary>
        internal string Select<T>(IQueryExtender QueryExtender)
        {
            IDataMap Mapper = this.GetMapper<T>();

            string[] Columns = ColumnBuilder(Mapper, dbCommandType.Select, null);
            string Where = WhereBuilder(Mapper, null, QueryExtender == null ? "" : QueryExtender.Where);
            string[] Order = OrderBuilder(Mapper, QueryExtender == null ? "" : QueryExtender.Sort);
            if (QueryExtender != null)
            {
                if (QueryExtender.RowCount == true)
                {

                    // The window count is added to both the column list and the alias list so a
                    // paged wrapper can still select it by name.
                    Columns[0] = " COUNT(*) OVER() \"RowsCount\"," + Columns[0];
                    Columns[1] = " \"RowsCount\"," + Columns[1];
                }
                // Paging hands every fragment to the dialect, which builds the whole statement
                // itself.
                if (QueryExtender.Paging == true)
                    return Builder.Select(Columns, Where, Order, QueryExtender, Mapper);
            }
            
            // A non-empty "Select" query template replaces the quoted entity name, so the FROM
            // target can be any text the map supplies.
            string TableName = "\"" + Mapper.EntityName + "\"";
            if (Mapper.QueryTemplates.Count > 0 && Mapper.QueryTemplates["Select"].Length > 0)
                TableName = Mapper.QueryTemplates["Select"];
            return new StringBuilder("SELECT ").Append(Columns[0]).Append(" FROM ")
                .Append(TableName)
                .Append(Where).Append(Order[0]).ToString();

        }
        /// <summary>
        /// Uses the Always command, so columns that are read-only only for Insert or only for
        /// Update are still written.
        /// </summary>
        internal string UpSert<T>(dynamic Data, QueryExtender QueryExtender = null)
        {
            IDataMap Mapper = this.GetMapper<T>();

            return Builder.UpSert(
                ColumnBuilder(Mapper, dbCommandType.Always, Data),
                WhereBuilder(Mapper, Data, QueryExtender == null ? "" : QueryExtender.Where),
                Mapper);
            
        }
        /// <summary>
        /// Builds the condition from key values, filter properties and the caller's Where.
        /// </summary>
        internal string Delete<T>(dynamic Data, QueryExtender QueryExtender = null)
        {
            IDataMap Mapper = this.GetMapper<T>();

            string columns = WhereBuilder(Mapper, Data, QueryExtender == null ? "" : QueryExtender.Where);
            // A delete with no condition at all is refused with an exception instead of producing
            // a statement that would affect the whole table.
            if (columns.Trim() == "")
            {
                throw new Exception("DOES NOT CONTAIN FILTER");
            }
            
            return Builder.Delete(columns, Mapper);

        }
        /// <summary>
        /// Column and WHERE fragments are built with Insert rules and the dialect decides how to
        /// lay them out.
        /// </summary>
        internal string Insert<T>(dynamic Data, QueryExtender QueryExtender = null)
        {
            IDataMap Mapper = this.GetMapper<T>();

            return Builder.Insert(
                ColumnBuilder(Mapper, dbCommandType.Insert, Data),
                WhereBuilder(Mapper, Data, QueryExtender == null ? "" : QueryExtender.Where),
                Mapper);



        }
        /// <summary>
        /// Same as Insert but with Update read-only rules, so a column read-only only on Insert is
        /// written here.
        /// </summary>
        internal string Update<T>(dynamic Data, QueryExtender QueryExtender = null)
        {
            IDataMap Mapper = this.GetMapper<T>();

            return Builder.Update(
                ColumnBuilder(Mapper, dbCommandType.Update, Data),
                WhereBuilder(Mapper, Data, QueryExtender == null ? "" : QueryExtender.Where),
                Mapper);

            
        }
        #endregion
    }
}
