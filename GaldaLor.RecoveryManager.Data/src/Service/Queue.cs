/*
 * Plain data holder for a queue's id, name and operation strings.
 */
namespace GaldaLor.RecoveryManager.Data.Service
{
    public class Queue
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Operation { get; set; }
    }
}
