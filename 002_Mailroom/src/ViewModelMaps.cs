using AutoMapper;

namespace Mailroom
{
    /// <summary>
    /// The maps between view models and API models that NMapperConfig.Mapper carries.
    /// </summary>
    public static class ViewModelMaps
    {
        public static IMapper Create()
        {
            return new MapperConfiguration(cfg =>
            {
            }).CreateMapper();
        }
    }
}
