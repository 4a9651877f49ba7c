/*
 * Converts contact entities into contact models for one portal. It implements the mapper interface
 * explicitly, so its methods are reachable only through an IModelMapper<ContactEntity,
 * ContactModel> reference. Only the two-argument EntityToModel does any work; every other
 * interface method throws NotSupportedException, so callers must pass a portal id to convert a
 * contact.
 */
using System;
using System.Collections.Generic;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Util
{
    public class ContactMapper : IModelMapper<ContactEntity, ContactModel>
    {
        List<ContactModel> IModelMapper<ContactEntity, ContactModel>.EntitiesToModels(List<ContactEntity> entities)
        {
            throw new NotSupportedException();
        }

        ContactModel IModelMapper<ContactEntity, ContactModel>.EntityToModel(ContactEntity entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies each entity field one to one and takes portal_id from the caller instead of the
        /// entity. The same entity mapped with two different ids gives models that differ only in
        /// portal_id. A null entity throws on the first property read.
        /// </summary>
        ContactModel IModelMapper<ContactEntity, ContactModel>.EntityToModel(ContactEntity entity, int portal_id)
        {
            return new ContactModel()
            {
                id = entity.id,
                owner_id = entity.owner_id,
                dbid = entity.dbid,
                username = entity.username,
                name = entity.name,
                surname = entity.surname,
                email = entity.email,
                sigla_h323 = entity.sigla_h323,
                company = entity.company,
                company_role = entity.company_role,
                department = entity.department,
                department_id = entity.department_id,
                phone_office = entity.phone_office,
                phone_personal = entity.phone_personal,
                image_uid = entity.image_uid,
                user_group = entity.user_group,
                archived = entity.archived,
                blocked = entity.blocked,
                eliminated = entity.eliminated,
                perfpf = entity.perfpf,
                draft = entity.draft,
                time_until_muted = entity.time_until_muted,
                portal_id = portal_id
            };
        }

        List<ContactEntity> IModelMapper<ContactEntity, ContactModel>.ModelsToEntities(List<ContactModel> models)
        {
            throw new NotSupportedException();
        }

        ContactEntity IModelMapper<ContactEntity, ContactModel>.ModelToEntity(ContactModel model)
        {
            throw new NotSupportedException();
        }
    }
}
