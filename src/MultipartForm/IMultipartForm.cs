namespace MultipartForm
{
    /// <summary>
    /// The body and the Content-Type header holding its boundary go together.
    /// </summary>
    public interface IMultipartForm
    {
        byte[] Payload { get; }
        IHttpHeaders ContentTypeHeader { get; }
    }
}
