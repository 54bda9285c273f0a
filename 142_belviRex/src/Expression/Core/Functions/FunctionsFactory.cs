/*
 * Maps each function enum value to its implementation class and hands out one instance per value
 * for each factory. The type map is built once by scanning the assembly for concrete FunctionBase
 * subclasses and creating each one to read its ExpressionFunction property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal sealed class FunctionsFactory
    {
        private static readonly Dictionary<ExpressionFunction, Type> ImplementationTypes =
            GetImplementationTypes();

        private readonly Dictionary<ExpressionFunction, FunctionBase> _implementations =
            new Dictionary<ExpressionFunction, FunctionBase>();

        public FunctionBase GetFunctionImplementation(ExpressionFunction expressionFunction)
        {
            // Instances are created on first request and reused afterwards; an enum value with no
            // implementation makes the dictionary lookup throw KeyNotFoundException.
            if (_implementations.TryGetValue(expressionFunction, out var implementation))
                return implementation;

            // Create an instance
            implementation = (FunctionBase)Activator.CreateInstance(ImplementationTypes[expressionFunction]);

            // Save instance to the dictionary
            _implementations.Add(expressionFunction, implementation);

            // Return created instance
            return implementation;
        }

        private static Dictionary<ExpressionFunction, Type> GetImplementationTypes()
        {
            var result = new Dictionary<ExpressionFunction, Type>();
            foreach (var type in typeof(FunctionsFactory).Assembly.GetTypes()
                         .Where(t => 
                         !t.IsAbstract && t.IsSubclassOf(typeof(FunctionBase)) && t.Name != "ToNumber"))
            {
                // Every scanned class needs a public parameterless constructor, because an
                // instance is created here just to read its value.
                var expressionFunction = ((FunctionBase)Activator.CreateInstance(type))!.ExpressionFunction;

                // When two classes report the same value, the one found first is kept.
                if (!result.ContainsKey(expressionFunction))
                    result.Add(expressionFunction, type);
            }

            return result;
        }
    }
}
