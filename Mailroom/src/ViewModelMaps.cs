using AutoMapper;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Mailroom.Models;
using Mailroom.ViewModels.Detail;
using Mailroom.ViewModels.MailViews;

namespace Mailroom
{
    /// <summary>
    /// The maps between view models and API models that NMapperConfig.Mapper carries; members
    /// that only the view models have are left alone.
    /// </summary>
    public static class ViewModelMaps
    {
        public static IMapper Create()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<mTag, TagViewModel>().ReverseMap();
                cfg.CreateMap<mJournal, JournalViewModel>().ReverseMap();
                cfg.CreateMap<mSaftTDocumentClassification, SaftDocumentClassificationViewModel>().ReverseMap();
                cfg.CreateMap<mMailType, MailTypeViewModel>().ReverseMap();
                cfg.CreateMap<mContact, ContactViewModel>().ReverseMap();
                cfg.CreateMap<mUser, UserViewModel>().ReverseMap();
                // The view models' archive tree does not exist yet while they are mapped from the
                // entity: their constructors set EntityArchiveStructure themselves.
                cfg.CreateMap<mDepartment, DepartmentViewModel>().ForMember(d => d.EntityArchiveStructure, o => o.Ignore()).ReverseMap();
                cfg.CreateMap<mOrganization, OrganizationViewModel>().ForMember(d => d.EntityArchiveStructure, o => o.Ignore()).ReverseMap();
                cfg.CreateMap<mMail, DetailMailViewModel>().ReverseMap();
                cfg.CreateMap<mAttach, AttachViewModel>().ReverseMap();
                cfg.CreateMap<ImportFolderItemPreviewViewModel, mMail>();
            }).CreateMapper();
        }
    }
}
