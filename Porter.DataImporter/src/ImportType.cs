/*
 * Names the import kinds; the first member is value zero, the enum's default.
 */
namespace Porter.DataImporter {

    using System.Xml.Serialization;

    public enum ImportType {
        PurgeWorkdayStagingData,
        AcademicUnits,
        PersonsFAS,
        PersonsNonFAS,
        Leaves,
        Schools,
    }
}
