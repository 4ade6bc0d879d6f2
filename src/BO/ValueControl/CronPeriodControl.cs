/*
 * Period control that resets a counter on a Quartz cron schedule. When the inherited CheckExpired
 * finds the expire date has passed, InitDate moves ExpireDate to the next fire time after now.
 * GetInitTime then gives the reset time, which is the schedule's previous fire time if it has one,
 * or else now. Expression must hold a valid cron string before any check runs, because both
 * methods parse it each time they are called.
 */
using System;
using Quartz;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Контроллер для счетчика, определяющий сброс по расписанию, заданному в Cron-выражении
  /// </summary>
  public class CronPeriodControl : CounterPeriodControl
  {
    private string expression;

    /// <summary>
    /// The base sets the expire date to now and leaves the expression null, so Expression must be
    /// assigned before a check.
    /// </summary>
    public CronPeriodControl()
    {
    }

    /// <summary>
    /// Assigns the field directly, without the setter's validation. Clone then runs the setter
    /// through Fill.
    /// </summary>
    public CronPeriodControl(DateTime expireDate, string expression): base(expireDate)
    {
      this.expression = expression;
    }

    public virtual string Expression
    {
      get { return expression; }
      set
      {
        if (!CronExpression.IsValidExpression(value))
        {
          
          throw new BusinessProcessException("Cron Expression is not valid", "Период задан неверно");
        }
        expression = value;
      }
    }

    protected override void InitDate()
    {
      var cron = new CronExpression(expression);
      // Returns a DateTimeOffset?, which is null when the schedule has no later fire time.
      var nextFireTimeUtc = cron.GetNextValidTimeAfter(DateTime.Now);
      if (!nextFireTimeUtc.HasValue)
      {
        // expression never returns theese values, though it's unsafe to leave it,
        // because during next check expired time will still remain the same, so need to disable it
        IsActive = false;
        return;
      }
      // Converted to local time because the inherited CheckExpired compares ExpireDate with
      // DateTime.Now.
      ExpireDate = nextFireTimeUtc.Value.LocalDateTime;
    }

    protected override DateTime GetInitTime()
    {
      var cron = new CronExpression(expression);
      var time = cron.GetTimeBefore(DateTime.Now);
      if (time.HasValue)
      {
        return time.Value.LocalDateTime;
      }
      // With no earlier fire time, the reset is stamped with the current moment.
      return base.GetInitTime();
    }

    public override CounterPeriodControl Clone()
    {
      var newCounter = new CronPeriodControl(ExpireDate, Expression);
      Fill(newCounter);

      return newCounter;
    }

    public override void Fill(CounterPeriodControl destination)
    {
      // The destination is checked against this class before anything is copied.
      var cronPeriodControl = this.ValidateClass(destination);
      base.Fill(destination);
      SimpleFieldsFill(cronPeriodControl);
    }

    private void SimpleFieldsFill(CronPeriodControl control)
    {
      // Goes through the property setter, so an invalid expression throws BusinessProcessException
      // here.
      control.Expression = expression;
    }

    public override void Update(IUpdatable template)
    {
      // The base Update copies IsActive but keeps this control's ExpireDate. Only the expression
      // then comes from the template.
      base.Update(template);
      var cronPeriodControlTemplate = this.ValidateClass(template);
      cronPeriodControlTemplate.SimpleFieldsFill(this);
    }
  }
}
