/*
 * Holds one shared registry that maps each ValueRetrieverType to a single retriever instance. The
 * private constructor fills it with seven built-in retrievers, each keyed by the type it reports
 * about itself. Callers reach the registry through GetInstance and look retrievers up by type.
 */
using Brarovo.Card.Domain.BO.Notification.ValueRetrievers;
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    public class ValueRetrievers
    {
        private static readonly ValueRetrievers instance = new ValueRetrievers();
        private readonly Dictionary<ValueRetrieverType, IValueRetriever> valueRetrievers = new Dictionary<ValueRetrieverType, IValueRetriever>();

        private ValueRetrievers()
        {
            // регистрируем стандартные value retrievers
            registerValueRetriever(new LeftValueRetriever());
            registerValueRetriever(new MaxLimitValueRetriever());
            registerValueRetriever(new SelfValueRetriever());
            registerValueRetriever(new LeftToMinValueRetriever());
            registerValueRetriever(new MinLimitValueRetriever());
            registerValueRetriever(new NewMinusOldValueRetriever());
            registerValueRetriever(new OldMinusNewValueRetriever());
        }

        /// <summary>
        /// Регистрирует инстанс value retriever'а
        /// </summary>
        /// <param name="valueRetriever">Инстанс, который нужно зарегистрировать</param>
        private void registerValueRetriever(IValueRetriever valueRetriever)
        {
            // Dictionary.Add throws on a repeated key, so two retrievers reporting the same type
            // would make static initialization fail on the first use of the class.
            valueRetrievers.Add(valueRetriever.GetRetrieverType(), valueRetriever);
        }

        public static ValueRetrievers GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Возвращает value retriever, соответствующий типу
        /// </summary>
        /// <param name="type">Тип value retriever'а</param>
        /// <returns>Value retriever, соответствующий type</returns>
        public IValueRetriever GetValueRetriever(ValueRetrieverType type)
        {
            // An unregistered type raises ArgumentException rather than returning null.
            if (!valueRetrievers.ContainsKey(type))
                throw new ArgumentException("Value Retriever with type '" + type + "' doesn't exist");
            return valueRetrievers[type];
        }
    }
}
