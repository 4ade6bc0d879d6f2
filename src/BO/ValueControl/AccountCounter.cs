/*
 * Counter for movements on an account. It subtracts the amount on the source side and adds it on
 * the destination side. Equality and the hash code depend only on Id. Clone builds a new counter
 * and copies everything through the base Fill.
 */
using System;
using System.Collections.Generic;

using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Счетчик, используемый в качестве учетчика движений по экаунту.
  /// </summary>
  public class AccountCounter : AbstractCounter
  {
    public AccountCounter()
    {
    }

    public AccountCounter(string code, IEnumerable<string> filter, decimal defaultValue)
      : base(code, filter, defaultValue)
    {
    }

    protected override void CountSpecific(string item, decimal value, bool isSource)
    {
      // Example: value 100 and amount 30 give 70 on the source side and 130 on the destination
      // side.
      if (isSource)
      {
        counterValue -= value;
      }
      else
      {
        counterValue += value;
      }
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      // Any object that is not an AccountCounter is unequal, even if it has the same Id.
      var counter = obj as AccountCounter;
      if (counter == null)
      {
        return false;
      }

      return Id.Equals(counter.Id);
    }

    public override AbstractCounter Clone()
    {
      var newCounter = new AccountCounter();
      Fill(newCounter);

      return newCounter;
    }
  }
}
