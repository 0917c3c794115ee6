/*
 * Bundles a request's outcome, its State, untyped Data, numeric Code and Msg; the three-argument
 * constructor leaves Data null, the empty one leaves everything at defaults.
 */
namespace PelriRia.Models
{
    public class RequestResult
    {
        public RequestResult()
        {
        }

        public RequestResult(RequestState state, string msg, int code)
        {
            State = state;
            Msg = msg;
            Code = code;
        }

        public RequestState State { get; set; }

        public object Data { get; set; }

        public int Code { get; set; }

        public string Msg { get; set; }
    }
}
