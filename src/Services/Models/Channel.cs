/*
 * A stored channel's database Id and name; Dapper splits channel rows at Id.
 */
namespace dmsCloudService.Services.Models
{
    public class Channel
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
