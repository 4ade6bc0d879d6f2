/*
 * Keeps a flat copy of a service request so that it can be processed or stored on its own. The
 * constructor copies the request's time, service, source and destination ids, client request id,
 * value, status and id, then marks the record as New. External server id, service type id, related
 * request and processing revision are not copied. They keep their defaults until someone assigns
 * them. Every other member is a plain accessor over a private field. ToString joins the key fields
 * into one line of name=value pairs.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Запрос во вне
  /// </summary>
  public class ExternalServiceRequest : BaseEntity
  {
    /// <summary>
    /// Copied from the request's Time. For requests that are not online,
    /// AbstractCounter.ShouldCount compares this value with a counter's LastResetTime.
    /// </summary>
    private DateTime processingTime;
    private Guid serviceId;
    private Guid sourceId;
    private Guid destinationId;
    private Guid clientRequestId;
    private decimal value;
    private ServiceRequestStatus serviceRequestStatus;
    private ExternalServiceRequestStatus status;
    private Guid? serviceRequestId;
    /// <summary>
    /// The request constructor does not set this field, so it stays Guid.Empty until it is
    /// assigned.
    /// </summary>
    private Guid externalServerId;

    /// <summary>
    /// Leaves every field at its default: Guid.Empty, zero, and the enums' default values. Status
    /// is not set to New here.
    /// </summary>
    public ExternalServiceRequest() { }

    /// <summary>
    /// Reads Service.Id, Source.Id and Destination.Id. The request and all three of these must be
    /// non-null, or the constructor throws NullReferenceException.
    /// </summary>
    public ExternalServiceRequest(ServiceRequest serviceRequest)
    {
      processingTime = serviceRequest.Time;
      serviceId = serviceRequest.Service.Id;
      sourceId = serviceRequest.Source.Id;
      destinationId = serviceRequest.Destination.Id;
      clientRequestId = serviceRequest.ClientRequestId;
      value = serviceRequest.Value;
      serviceRequestStatus = serviceRequest.Status;
      serviceRequestId = serviceRequest.Id;
      // Each record built from a request starts in the New state, whatever the request's own
      // status is. The request's status is kept separately in serviceRequestStatus.
      status = ExternalServiceRequestStatus.New;
    }


    public virtual DateTime ProcessingTime
    {
      get { return processingTime; }
      set { processingTime = value; }
    }

    public virtual Guid ServiceId
    {
      get { return serviceId; }
      set { serviceId = value; }
    }

    public virtual Guid SourceId
    {
      get { return sourceId; }
      set { sourceId = value; }
    }

    public virtual Guid DestinationId
    {
      get { return destinationId; }
      set { destinationId = value; }
    }

    public virtual Guid ClientRequestId
    {
      get { return clientRequestId; }
      set { clientRequestId = value; }
    }

    /// <summary>
    /// Статус внешней услуги
    /// </summary>
    public virtual ExternalServiceRequestStatus Status
    {
      get { return status; }
      set { status = value; }
    }

    public virtual Guid? ServiceRequestId
    {
      get { return serviceRequestId; }
      set { serviceRequestId = value; }
    }

    public virtual Guid ExternalServerId
    {
      get { return externalServerId; }
      set { externalServerId = value; }
    }

    public virtual decimal Value
    {
      get { return value; }
      // The field needs "this." because the setter's implicit parameter, also named value, hides
      // it.
      set { this.value = value; }
    }

    public virtual ServiceRequestStatus ServiceRequestStatus
    {
      get { return serviceRequestStatus; }
      set { serviceRequestStatus = value; }
    }

    public virtual Guid? ServiceTypeId { get; set; }

    /// <summary>
    /// В поле сохраняется только идентификатор запроса на сервере где была создана услуга
    /// (идентификатор ExternalServiceRequest). При этом Id запроса - id запроса в месте обработки запроса
    /// </summary>
    public virtual Guid? RelatedExternalRequest { get; set; }
    /// <summary>
    /// Ревизия, при которой услуга была обработана
    /// </summary>
    public virtual long ProcessingRevision { get; set; }


    public override string ToString()
    {
      // Uses the inherited id field. The client request id and both status-related ids are not
      // part of the string.
      return string.Format("id={0}, service={1}, sourceId={2}, destinationId={3}, processingTime={4}, value={5}, status={6}, externalServerId={7}",
                            id, serviceId, sourceId, destinationId, processingTime, value, status, externalServerId);
    }
  }
}
