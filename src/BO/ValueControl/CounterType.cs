/*
 * Named counter type with a flag for text values and a collection of value retriever types. Update
 * copies the name, the flag and the collection from the template. ToString returns the name, or an
 * empty string when it is null.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Тип счётчика
  /// </summary>
  public class CounterType : BaseRevisionEntity
  {
    private string name;

    /// <summary>
    /// Имя типа
    /// </summary>
    public virtual string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// Признак текстового значения
    /// </summary>
    public virtual bool IsTextValue { get; set; } 


    /// <summary>
    /// Has no initializer, so it is null until it is assigned.
    /// </summary>
    public virtual ICollection<ValueRetrieverType> ValueRetrieverTypes { get; set; }

    public CounterType()
    {
    }

    public CounterType(string name)
    {
      this.name = name;
    }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var counterTypeTemplate = this.ValidateClass(template);
      Name = counterTypeTemplate.Name;
      IsTextValue = counterTypeTemplate.IsTextValue;
      // Takes the template's collection instance, so both types share it.
      ValueRetrieverTypes = counterTypeTemplate.ValueRetrieverTypes;
    }

    public override string ToString()
    {
      // Never returns null. A type without a name prints as an empty string.
      return Name ?? "";
    }
  }
}
