/*
 * Builds LINQ expression trees that feed a method parameter from a graph context or node
 * container, chosen by a marker attribute on that parameter. Each Try method returns false with a
 * null expression when its attribute is absent. When the attribute is present and the parameter
 * type fits, it returns true with an expression that reads a property off the context or
 * container, embedded as a constant. When the attribute is present but the type does not fit, it
 * throws ArgumentException. The property is read each time the compiled expression runs, so
 * callers see the current value, not the value at build time.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.API;
using System.Reflection;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public static class ContainerExpressionExtensions
    {
        public static bool TryGetTimeExpression(this IFlareContext context, ParameterInfo parameterInfo, out Expression expression)
        {
            if (parameterInfo.GetCustomAttribute<TimeAttribute>() != null)
            {
                if (parameterInfo.ParameterType == typeof(float)
                 || parameterInfo.ParameterType == typeof(double)
                 || parameterInfo.ParameterType == typeof(TimeSpan))
                {
                    // The property is looked up by name on the constant's type, so the Time
                    // property must exist with that exact name or Expression.Property throws while
                    // the tree is built.
                    var timeExpression = Expression.Property(Expression.Constant(context), "Time");

                    if (parameterInfo.ParameterType == typeof(TimeSpan))
                    {
                        expression = timeExpression;
                        return true;
                    }

                    // A double parameter receives the elapsed seconds, so a Time of 1.5 seconds
                    // yields 1.5.
                    if (parameterInfo.ParameterType == typeof(double))
                    {
                        expression = Expression.Property(timeExpression, "TotalSeconds");
                        return true;
                    }

                    if (parameterInfo.ParameterType == typeof(float))
                    {
                        // The float case reads the same double TotalSeconds and narrows it with a
                        // convert node, so 1.5 seconds becomes 1.5f.
                        expression = Expression.Convert(Expression.Property(timeExpression, "TotalSeconds"), typeof(float));
                        return true;
                    }

                    // Only reached if the outer type test admits a type that none of the three
                    // branches above handles.
                    throw new NotSupportedException("Time parameter should have been set, if that error occurs please report the error code : TIMEATTRIBUTE");
                }
                else
                {
                    throw new ArgumentException("Time attribute can only be mapped to float/double or Timespan data types");
                }
            }
            expression = null;
            return false;
        }

        public static bool TryGetObjectIdExpression(this INodeContainer container, ParameterInfo parameterInfo, out Expression expression)
        {
            if (parameterInfo.GetCustomAttribute<ObjectIdAttribute>() != null)
            {
                if (parameterInfo.ParameterType == typeof(Guid))
                {
                    // The result is a live read of UniqueId on this container, so the parameter
                    // receives that container's Guid each time the expression runs.
                    var objectIdExpression = Expression.Property(Expression.Constant(container), "UniqueId");
                    expression = objectIdExpression;
                    return true;
                }
                else
                {
                    throw new ArgumentException("Object id attribute can only be mapped to guid data types");
                }
            }
            expression = null;
            return false;
        }

        public static bool TryGetTitleExpression(this INodeContainer container, ParameterInfo parameterInfo, out Expression expression)
        {
            if (parameterInfo.GetCustomAttribute<TitleAttribute>() != null)
            {
                if (parameterInfo.ParameterType == typeof(string))
                {
                    // Reads TitleAsString, again by property name, so the string is fetched when
                    // the expression runs and not captured here.
                    var objectIdExpression = Expression.Property(Expression.Constant(container), "TitleAsString");
                    expression = objectIdExpression;
                    return true;
                }
                else
                {
                    throw new ArgumentException("Title attribute can only be mapped to string data types");
                }
            }
            expression = null;
            return false;
        }
    }
}
