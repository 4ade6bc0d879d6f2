/*
 * Holds the state of the service request being processed on the current thread. That state is the
 * request, the active service, the source and destination actors, the external request that
 * started it, the request type and a list of additional services without duplicates. The instance
 * is created on first access and kept per thread, so a value set on one thread is not seen on
 * another. Counters read it to decide whether to count or validate and what to report. They also
 * add services to it when a limit is reached exactly. Clear resets it so the next request on the
 * same thread starts from Online and empty fields.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Контекст запроса на оказание услуги
  /// </summary>
  public class ServiceRequestContext
  {
    /// <summary>
    /// ThreadStatic gives each thread its own copy, which starts as null. The Instance getter fills
    /// it the first time that thread asks.
    /// </summary>
    [ThreadStatic]
    private static ServiceRequestContext instance;

    private ExternalServiceRequest externalServiceRequest;
    private ServiceRequestType serviceRequestType;
    private ServiceRequest serviceRequest;
    private Service currentService;
    private Accountable currentSource;
    private Accountable currentDestination;
    /// <summary>
    /// Readonly, so one list lives as long as the context does. Clear empties this list instead of
    /// replacing it, so callers holding AdditionalServices see it emptied.
    /// </summary>
    private readonly IList<Service> additionalServices;


    public static ServiceRequestContext Instance
    {
      // On a given thread this always returns the same non-null object, creating it on first use.
      get { return instance ?? (instance = new ServiceRequestContext()); }
    }


    /// <summary>
    /// Private, so Instance is the only way to get a context. A new context starts as an Online
    /// request.
    /// </summary>
    private ServiceRequestContext()
    {
      serviceRequestType = ServiceRequestType.Online;
      additionalServices = new List<Service>();
    }

    /// <summary>
    /// Инициировавшая услуга внешняя услуга
    /// </summary>
    public virtual ExternalServiceRequest ExternalServiceRequest
    {
      get { return externalServiceRequest; }
      set { externalServiceRequest = value; }
    }

    public virtual ServiceRequestType ServiceRequestType
    {
      get { return serviceRequestType; }
      set { serviceRequestType = value; }
    }

    /// <summary>
    /// Запрос
    /// </summary>
    public virtual ServiceRequest ServiceRequest
    {
      get { return serviceRequest; }
      set { serviceRequest = value; }
    }

    /// <summary>
    /// Активная услуга
    /// </summary>
    public virtual Service CurrentService
    {
      get { return currentService; }
      set { currentService = value; }
    }

    /// <summary>
    /// Актор-источник
    /// </summary>
    public virtual Accountable CurrentSource
    {
      get { return currentSource; }
      set { currentSource = value; }
    }

    /// <summary>
    /// Актор-цель
    /// </summary>
    public virtual Accountable CurrentDestination
    {
      get { return currentDestination; }
      set { currentDestination = value; }
    }

    public virtual DateTime ServiceTime { get; set; }

    public virtual IList<Service> AdditionalServices
    {
      get { return additionalServices; }
    }

    public virtual bool IsAutomatic { get; set; }

    /// <summary>
    /// Регистрирует дополнительную услугу
    /// </summary>
    /// <param name="service"></param>
    public virtual void RegisterAdditionalService(Service service)
    {
      // Uses Service equality, so a service that is already registered is skipped. Calling this
      // twice with the same service leaves one entry.
      if (additionalServices.Contains(service))
      {
        return;
      }

      additionalServices.Add(service);
    }

    /// <summary>
    /// Регистрирует группу дополнительных услуг
    /// </summary>
    /// <param name="services"></param>
    public virtual void RegisterAdditionalServices(IList<Service> services)
    {
      // A null list does nothing, so callers can pass lookup results without checking them first.
      if (services == null)
      {
        return;
      }

      foreach (var service in services)
      {
        RegisterAdditionalService(service);
      }
    }

    /// <summary>
    /// Resets the request data, the external request, the additional services and the type.
    /// ServiceTime and IsAutomatic are left as they are.
    /// </summary>
    public virtual void Clear()
    {
      ClearServiceInfo();
      ClearExternalServiceInfo();
      additionalServices.Clear();
      serviceRequestType = ServiceRequestType.Online;
    }

    /// <summary>
    /// Clears only the request and its actors. The external request, the additional services and
    /// the request type stay.
    /// </summary>
    public virtual void ClearServiceInfo()
    {
      serviceRequest = null;
      currentService = null;
      currentSource = null;
      currentDestination = null;
    }

    protected void ClearExternalServiceInfo()
    {
      externalServiceRequest = null;
    }
  }
}
