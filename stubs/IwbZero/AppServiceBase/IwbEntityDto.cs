// Stands in for the IwbZero framework: entity DTO bases whose key may be left empty on create.
namespace IwbZero.AppServiceBase
{
    public interface IIwbEntityDto<TPrimaryKey> where TPrimaryKey : struct
    {
        TPrimaryKey? Id { get; set; }
    }

    public class IwbEntityDto<TPrimaryKey> : IIwbEntityDto<TPrimaryKey> where TPrimaryKey : struct
    {
        public TPrimaryKey? Id { get; set; }
    }

    /// <summary>Entity DTO with a string key.</summary>
    public class IwbEntityDto
    {
        public string Id { get; set; }
    }
}
