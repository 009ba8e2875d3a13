// Stand-in for Unity's UnityWebRequestAsyncOperation: what SendWebRequest returns and a coroutine yields on.
// The frame loop polls it; it is done once the request's HttpClient task has finished.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            m_Request = request;
        }

        protected override bool PollDone()
        {
            return m_Request.Poll();
        }
    }
}
