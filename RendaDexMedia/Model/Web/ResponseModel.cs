namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// The answer of the web service (sw.aspx): {"first": success, "second": the result or the
    /// reason, ...}.
    /// </summary>
    public class ResponseModel
    {
        public object First { get; set; }

        public object Second { get; set; }
    }
}
