/*
 * Marks one interactable as active in a given encounter state of a campaign.
 */
namespace Evleren.Core.Postgres.Datatypes
{
    public class DBEncounterStateActiveInteractable : IDBDataType
    {
        public string encounter;
        public string interactable;
        public string stateid;
        public string campaign;

        public string TableName()
        {
            return "interactableinstate";
        }
    }
}
