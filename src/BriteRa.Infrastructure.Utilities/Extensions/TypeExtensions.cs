/*
 * Reflection and expression-tree helpers: a property-existence check, a property-by-property copy,
 * and combinators that merge two predicate lambdas. OrElse and AndAlso rebind the first lambda's
 * parameter to the second's through ReplaceVisitor. The result is therefore a single lambda with
 * one parameter that query providers can translate.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class TypeExtensions
    {
        public static bool HasProperty<T>(this T obj, string propertyName)
        {
            // Uses the runtime type, so a null obj throws NullReferenceException.
            return obj.GetType().GetProperty(propertyName) != null;
        }

        /// <summary>
        /// Perform a Copy of the object by copying the values of its public readable and writable non-virtual properties. NOTE: Private members are not copied using this method.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T DeepCopy<T>(this T source) where T : class
        {
            if (source == null)
                return null;

            // T needs a public parameterless constructor. The new instance is of type T even when
            // source is a derived type.
            T result = Activator.CreateInstance<T>();

            // Getters that are virtual but final, such as interface implementations, are still
            // copied; overridable ones are skipped.
            var sourceProperties = source.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.GetMethod != null && (!x.GetMethod.IsVirtual || x.GetMethod.IsFinal)).ToList();
            foreach (var p in sourceProperties)
            {
                var val = p.GetValue(source);
                // Values are assigned as they are, so reference-type properties end up shared
                // between the source and the copy.
                p.SetValue(result, val);
            }

            return result;
        }

        public static Expression<Func<T, bool>> OrElse<T>(this Expression<Func<T, bool>> filter1,
                                                             Expression<Func<T, bool>> filter2)
        {
            // For example, x => x.A and y => y.B give y => y.A || y.B, reusing filter2's
            // parameter.
            var invokedExpr1 = new ReplaceVisitor(filter1.Parameters[0], filter2.Parameters[0])
                              .Visit(filter1.Body);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(invokedExpr1, filter2.Body), filter2.Parameters);
        }

        public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> filter1,
                                                             Expression<Func<T, bool>> filter2)
        {
            // Uses the same rebinding as OrElse, combined with a short-circuit AND.
            var invokedExpr1 = new ReplaceVisitor(filter1.Parameters[0], filter2.Parameters[0])
                              .Visit(filter1.Body);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(invokedExpr1, filter2.Body), filter2.Parameters);
        }

        class ReplaceVisitor : ExpressionVisitor
        {
            private readonly Expression from, to;

            public ReplaceVisitor(Expression from, Expression to)
            {
                this.from = from;
                this.to = to;
            }

            public override Expression Visit(Expression node)
            {
                // Matches by reference, so every use of the original parameter node is swapped.
                return node == from ? to : base.Visit(node);
            }
        }
    }
}
