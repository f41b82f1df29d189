namespace Quabera
{
    /// <summary>
    /// Response of an StxEtx request, including the function code.
    /// </summary>
    internal class StxEtxResult
    {
        private readonly string _response;

        public StxEtxResult(string response)
        {
            _response = response;
        }

        public static implicit operator StxEtxResult(string response)
        {
            return new StxEtxResult(response);
        }

        public string Substring(int startIndex)
        {
            return _response.Substring(startIndex);
        }
    }
}
