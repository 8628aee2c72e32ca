/*
 * Lifecycle of one cloud job import, set by DataImportService and JobService.
 */
namespace dmsCloudService.Common.Enums
{
    public enum ImportStatus { NotImported, Importing, Imported, Cancelled, Failed }
}
