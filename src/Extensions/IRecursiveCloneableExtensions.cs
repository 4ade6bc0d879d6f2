using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Extensions
{
    /// <summary>
    /// Расширения для интерфейса IRecursiveCloneable
    /// </summary>
    public static class IRecursiveCloneableExtensions
    {
        /// <summary>
        /// Клонирование объекта
        /// </summary>
        /// <typeparam name="TType">Тип объекта</typeparam>
        /// <param name="cloneable">Объект, реализующий IRecursiveCloneable</param>
        /// <returns>Клоон объекта</returns>
        public static TType Clone<TType>(this IRecursiveCloneable<TType> cloneable)
        {
            // TType needs a public parameterless constructor, or Activator throws. Fill then
            // copies the state into the new instance.
            var clone = Activator.CreateInstance<TType>();
            cloneable.Fill(clone);
            return clone;
        }
    }
}
