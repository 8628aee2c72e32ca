/*
 * Kinds of job, sent to the cloud as the numbers 0 to 2.
 */
namespace dmsCloudService.Common.Enums
{
    public enum JobType { Field, Workshop, Simulation }
}
