/*
 * Pairs a ResourceID with the time of its last hardware scan, stored as a string.
 */
namespace SOLDERA.API.ILMT.Model
{
    class GS_WORKSTATION_STATUS
    {
        public string ResourceID { get; set; }
        public string LastHWScan { get; set; }
    }
}
