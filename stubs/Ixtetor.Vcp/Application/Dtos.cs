// Stand-in for the Ixtetor.Vcp framework's application and domain contracts.
namespace Ixtetor.Vcp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; } = default!;
    }

    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; } = [];
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }
    }

    public class LimitedResultRequestDto
    {
        public static int DefaultMaxResultCount { get; set; } = 10;

        public int MaxResultCount { get; set; } = DefaultMaxResultCount;
    }

    public class PagedAndSortedResultRequestDto : LimitedResultRequestDto
    {
        public int SkipCount { get; set; }

        public string? Sorting { get; set; }
    }
}

namespace Ixtetor.Vcp.Domain.Entities
{
    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }
}
