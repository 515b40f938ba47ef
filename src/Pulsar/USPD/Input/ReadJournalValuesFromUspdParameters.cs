/*
 * Concrete, member-less journal-read input; every serialized field is inherited.
 */
namespace Pulsar.USPD.Input
{
    public sealed class ReadJournalValuesFromUspdParameters : BasicReadJournalValuesParameters
    {
        public ReadJournalValuesFromUspdParameters() : base()
        {
        }
    }
}
