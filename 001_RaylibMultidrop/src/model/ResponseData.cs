/*
 * An immutable pair of a response string and its timestamp. The helper divides by 1e6, so a
 * timestamp of 2,500,000 gives 2.5 seconds.
 */
namespace Raylib.Multidrop.model
{
    public struct ResponseData
    {
        public readonly string Response;
        public readonly double Timestamp;

        public ResponseData(string response, double timestamp)
        {
            Response = response;
            Timestamp = timestamp;
        }

        public static double GetTimeStampInSeconds(ResponseData data)
        {
            return data.Timestamp / 1e6;
        }
    }
}
