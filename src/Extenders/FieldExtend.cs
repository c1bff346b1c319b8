/*
 * Describes one condition on a property of T: the property name, an operator, a value and a filter
 * flag. Extender.Field builds it from a lambda that selects the property, and Sql always returns
 * an empty string.
 */
using Binarytree.Data.Enums;
using Binarytree.Data.Mapping;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Binarytree.Data.Extenders {
    /// <summary>
    /// 查询拓展
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FieldExtend<T>:IExtender where T:class {
        public object Value { get; set; }

        /// <summary>
        /// 获取或设置用于作为筛选条件的bool值
        /// </summary>
        public bool isFilter { get; set; }

        public string PropertyName { get; set; }

        public Operator Operator { get; set; }

        public FieldExtend() {
            // New conditions count as filters unless the caller turns the flag off.
            isFilter = true;
        }

        public string Sql()
        {
            return "";
        }
    }

    public static class Extender {
        /// <summary>
        /// 构造实现 IExtender 接口的表达式
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <param name="op"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IExtender Field<T>(Expression<Func<T, object>> expression, Operator op, object value) where T : class {
            // The member found by the expression is cast with as. If the member is not a property,
            // the result is null and reading Name throws NullReferenceException.
            PropertyInfo PropertyInfo = MappingHelper.GetProperty(expression) as PropertyInfo;

            return new FieldExtend<T>() {
                PropertyName = PropertyInfo.Name,
                Operator = op,
                Value = value
            };
        }
    }
}
