// Stands in for the IwbZero framework: builds query predicates from field names and values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using IwbZero.AppServiceBase;

namespace IwbZero.ToolCommon.Lambda
{
    public enum LambdaFieldType
    {
        String = 0,
        Number = 1,
        DateTime = 2,
        Bool = 3
    }

    public enum LambdaExpType
    {
        Equal = 0,
        NotEqual = 1,
        Greater = 2,
        GreaterOrEqual = 3,
        Less = 4,
        LessOrEqual = 5,
        Contains = 6,
        StartsWith = 7,
        EndsWith = 8
    }

    /// <summary>One condition: property <see cref="FieldName"/> compared with <see cref="FieldValue"/>.</summary>
    public class LambdaObject
    {
        public LambdaFieldType FieldType { get; set; }

        public string FieldName { get; set; }

        public object FieldValue { get; set; }

        public LambdaExpType ExpType { get; set; }
    }

    public static class LambdaHelper
    {
        /// <summary>The conditions joined with "and"; null when there are none.</summary>
        public static Expression<Func<T, bool>> GetExp<T>(List<LambdaObject> conditions)
        {
            var p = Expression.Parameter(typeof(T), "a");
            Expression body = null;
            foreach (var c in conditions ?? new List<LambdaObject>())
            {
                var one = Compare(Expression.Property(p, c.FieldName), c.FieldValue, c.ExpType);
                body = body == null ? one : Expression.AndAlso(body, one);
            }
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, p);
        }

        /// <summary>a => a.Id == id</summary>
        public static Expression<Func<TEntity, bool>> CreatePrimaryKeyExp<TEntity, TPrimaryKey>(TPrimaryKey id)
        {
            return GetExp<TEntity>(new List<LambdaObject> { new LambdaObject { FieldName = "Id", FieldValue = id } });
        }

        /// <summary>
        /// Applies a paged request's filters: <c>KeyWords</c> contained in property <c>KeyField</c>, every
        /// <c>SearchList</c> condition, and <c>ExtWhere</c> as a dynamic-LINQ predicate.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(IQueryable<T> query, IIwbPagedRequest input)
        {
            if (input == null)
                return query;
            var conditions = new List<LambdaObject>();
            if (!string.IsNullOrEmpty(input.KeyWords) && !string.IsNullOrEmpty(input.KeyField))
                conditions.Add(new LambdaObject { FieldName = input.KeyField, FieldValue = input.KeyWords, ExpType = LambdaExpType.Contains });
            foreach (var s in input.SearchList ?? new List<KeyValueSearch>())
            {
                if (string.IsNullOrEmpty(s.KeyWords) || string.IsNullOrEmpty(s.KeyField))
                    continue;
                conditions.Add(new LambdaObject
                {
                    FieldName = s.KeyField,
                    FieldValue = s.KeyWords,
                    FieldType = (LambdaFieldType)s.FieldType,
                    ExpType = (LambdaExpType)s.ExpType
                });
            }
            var exp = GetExp<T>(conditions);
            if (exp != null)
                query = query.Where(exp);
            if (!string.IsNullOrEmpty(input.ExtWhere))
                query = query.Where(input.ExtWhere);
            return query;
        }

        private static Expression Compare(MemberExpression left, object value, LambdaExpType expType)
        {
            var type = left.Type;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value != null && !target.IsInstanceOfType(value))
                value = target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target);
            var right = Expression.Constant(value, type);
            switch (expType)
            {
                case LambdaExpType.NotEqual: return Expression.NotEqual(left, right);
                case LambdaExpType.Greater: return Expression.GreaterThan(left, right);
                case LambdaExpType.GreaterOrEqual: return Expression.GreaterThanOrEqual(left, right);
                case LambdaExpType.Less: return Expression.LessThan(left, right);
                case LambdaExpType.LessOrEqual: return Expression.LessThanOrEqual(left, right);
                case LambdaExpType.Contains:
                case LambdaExpType.StartsWith:
                case LambdaExpType.EndsWith:
                    // Text comparisons work on the property's text (null never matches).
                    var text = type == typeof(string) ? (Expression)left : Expression.Call(left, "ToString", null);
                    var call = Expression.Call(text, expType.ToString(), null, Expression.Constant(value?.ToString() ?? "", typeof(string)));
                    return type.IsValueType && Nullable.GetUnderlyingType(type) == null
                        ? call
                        : Expression.AndAlso(Expression.NotEqual(left, Expression.Constant(null, type)), call);
                default: return Expression.Equal(left, right);
            }
        }
    }
}
