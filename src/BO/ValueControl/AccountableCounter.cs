/*
 * Counter for values kept by actors. It adds the amount whatever side the actor is on. Its values
 * and messages are formatted as integer amounts, not sums.
 */
using System.Collections.Generic;

using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Счетчик, используемый в качестве учетчика значений для акторов.
  /// </summary>
  public class AccountableCounter : AbstractCounter
  {
    public AccountableCounter()
    {
    }

    public AccountableCounter(string code, IEnumerable<string> filter, decimal defaultValue)
      : base(code, filter, defaultValue)
    {
    }

    protected override void CountSpecific(string item, decimal value, bool isSource)
    {
      // isSource is ignored. Example: value 5 and amount 2 give 7 on either side.
      counterValue += value;
    }

    public override AbstractCounter Clone()
    {
      var newCounter = new AccountableCounter();
      Fill(newCounter);

      return newCounter;
    }

    /// <summary>
    /// Used for the ExpectedValue and CurrentValue error parameters and for the default value in
    /// the values dictionary.
    /// </summary>
    public override string Format(decimal value)
    {
      return FormatHelper.FormatIntegerAmount(value);
    }

    public override string GetFormatMask()
    {
      return FormatHelper.IntegerAmountFormat;
    }
  }
}
