using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Контроллер счетчика, определяет момент сброса его значения.
  /// </summary>
  public class CounterPeriodControl : BaseUpdatableEntity, IRecursiveCloneable<CounterPeriodControl>, IValuesRetrievable
  {
    private DateTime expireDate;

    /// <summary>
    /// By default the reset moment is the construction time. The first check after any later moment
    /// therefore triggers a reset.
    /// </summary>
    public CounterPeriodControl() : this(DateTime.Now)
    {

    }

    protected CounterPeriodControl(DateTime expireDate)
    {
      this.expireDate = expireDate;
    }

    /// <summary>
    /// Момент сброса.
    /// </summary>
    public virtual DateTime ExpireDate
    {
      get { return expireDate; }
      protected set { expireDate = value; }
    }

    /// <summary>
    /// Признак активности
    /// </summary>
    public virtual bool IsActive
    {
      get { return isActive; }
      set { isActive = value; }
    }
    private bool isActive = true;

    /// <summary>
    /// Проверяет, пришло ли время сбросить счетчик, и вызывает делегат инициализации по умолчанию
    /// </summary>
    /// <param name="initDefault"></param>
    public virtual void CheckExpired(Action<DateTime> initDefault)
    {
      if (!isActive)
      {
        return;
      }
      // Only a strictly later time expires the control. An inactive control never resets.
      if (DateTime.Now.CompareTo(expireDate) > 0)
      {
        // The new reset moment is set before the delegate runs. In this class it becomes Now, so
        // every later check after time advances fires again. Subclasses change this through
        // InitDate and GetInitTime.
        InitDate();
        // initDefault is called only on expiry, but then it must not be null.
        initDefault(GetInitTime());
      }
    }

    /// <summary>
    /// Инициализирует время сброса (expireDate).
    /// </summary>
    protected virtual void InitDate()
    {
      expireDate = DateTime.Now;
    }

    protected virtual DateTime GetInitTime()
    {
      return DateTime.Now;
    }

    public virtual void Fill(CounterPeriodControl destination)
    {
      SimpleFieldsFill(destination);
    }

    /// <summary>
    /// Always creates a base CounterPeriodControl. A subclass has to override this to keep its own
    /// type and fields.
    /// </summary>
    public virtual CounterPeriodControl Clone()
    {
      var newCounter = new CounterPeriodControl();
      Fill(newCounter);

      return newCounter;
    }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var periodControlTemplate = this.ValidateClass(template);

      // Значение ExpireDate не трогаем, так как записи приходят 
      // из обменного модуля и при их добавлении/обновлении актера 
      // ExpireDate может уже быть не актуальным.
      periodControlTemplate.SimpleFieldsFill(this, true);
    }


    public virtual IDictionary<string, string> GetValuesDictionary()
    {
      IDictionary<string, string> values = new Dictionary<string, string>
       {
         {"ExpireDate", expireDate.ToString()}
       };

      return values;
    }

    public virtual IDictionary<string, string> GetValuesDictionary(string format)
    {
      return GetValuesDictionary();

    }

    private void SimpleFieldsFill(CounterPeriodControl destination)
    {
      SimpleFieldsFill(destination, false);
    }

    private void SimpleFieldsFill(CounterPeriodControl destination, bool skipExpireDate)
    {
      if (!skipExpireDate)
      {
        destination.expireDate = expireDate;
      }
      destination.isActive = isActive;
    }
  }
}
