/*
 * Holds one process-wide publisher on which updated schedule computer ids are announced; the
 * single static instance means every subscriber shares it.
 */
namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleComputerDataManager
    {
        private static readonly ScheduleComputerDataManager _current = new ScheduleComputerDataManager();
        private readonly Publisher<ScheduleComputerId> _updated = new Publisher<ScheduleComputerId>();

        public static ScheduleComputerDataManager Current
        {
            get { return _current; }
        }

        public Publisher<ScheduleComputerId> Updated
        {
            get { return _updated; }
        }
    }
}
