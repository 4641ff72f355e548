/*
 * Holds one failing check's status name, description and exception message for the JSON body.
 */
namespace Talneren.Common.HealthCheck
{
    public class HealthCheckError
    {
        public string Status { set; get; }
        public string Description { set; get; }
        public string Exception { set; get; }

    }
}
