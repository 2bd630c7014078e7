/*
 * Merges two predicate lambdas into one AndAlso lambda over a single parameter. ParameterReplacer,
 * an ExpressionVisitor, rebinds the right lambda's body to the left lambda's parameter before the
 * bodies are joined.
 */
using System;
using System.Linq.Expressions;

namespace Performance.Infrastructure
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// 两个条件 AndAlso 合并（共用同一参数，可被 EF 翻译）
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var parameter = left.Parameters[0];
            // Each lambda owns its own ParameterExpression, and without this rewrite the merged
            // body would still refer to the right lambda's unbound parameter. For example, x =>
            // x.Year > 0 and y => y.Month < 13 become x => x.Year > 0 && x.Month < 13.
            var body = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), parameter);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Parameters are matched by reference, so any other parameter, such as one in a
                // nested lambda, is left alone.
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
