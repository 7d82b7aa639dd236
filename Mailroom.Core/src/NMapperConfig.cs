/*
 * Holds the two AutoMapper instances that turn objects of one model family into another.
 * CoreMapper's maps are fixed when the class is first used, while Mapper starts empty and must be
 * assigned before any view model conversion.
 */
using AutoMapper;
using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Area;
using Mailroom.Core.LocalModels.Avatar;
using Mailroom.Core.LocalModels.EntityArchiveStructure;
using Mailroom.Core.LocalModels.SaftTDocumentClassification;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Avatar;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;

namespace Mailroom
{
    /// <summary>
    /// The object maps: CoreMapper maps API models to and from local rows; Mapper maps view models
    /// to and from API models and is set by the program at start.
    /// </summary>
    public static class NMapperConfig
    {
        /// <summary>
        /// Each CreateMap with ReverseMap registers both directions, so one line lets the cache
        /// services go from the API model to the local row and back; members are matched by name,
        /// and destination members with no counterpart keep the value the new object was built
        /// with.
        /// </summary>
        public static IMapper CoreMapper { get; } = new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<mArea, LocalArea>().ReverseMap();
            cfg.CreateMap<mAttach, LocalAttach>().ReverseMap();
            // Only the members whose names mMail and LocalAttach share are carried over, in either
            // direction.
            cfg.CreateMap<mMail, LocalAttach>().ReverseMap();
            cfg.CreateMap<mAvatar, LocalAvatar>().ReverseMap();
            cfg.CreateMap<mContact, LocalContact>().ReverseMap();
            cfg.CreateMap<mDepartment, LocalDepartment>().ReverseMap();
            cfg.CreateMap<mEntityArchiveStructure, LocalEntityArchiveStructure>().ReverseMap();
            cfg.CreateMap<mJournal, LocalJournal>().ReverseMap();
            cfg.CreateMap<mMailType, LocalMailType>().ReverseMap();
            cfg.CreateMap<mOrganization, LocalOrganization>().ReverseMap();
            cfg.CreateMap<mSaftTDocumentClassification, LocalSaftTDocumentClassification>().ReverseMap();
            cfg.CreateMap<mTag, LocalTag>().ReverseMap();
            cfg.CreateMap<mUser, LocalUser>().ReverseMap();
        }).CreateMapper();

        /// <summary>
        /// Null until App.OnStartup assigns ViewModelMaps.Create(), which happens before the host
        /// is built, so any use before that point finds no mapper.
        /// </summary>
        public static IMapper Mapper { get; set; }
    }
}
