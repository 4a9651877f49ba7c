/*
 * Converts messages between the MessageEntity and MessageModel shapes by copying each field by
 * name into a new object, either one at a time or for whole lists. The list methods project every
 * element through the single-item method, so an empty list gives an empty list and element order
 * is kept. EntityToModel also fills the model's flag from msg_flag, and one overload adds a portal
 * ID. ModelToEntity copies neither flag nor portalID back, so a model that goes through both
 * directions loses them.
 */
using System.Collections.Generic;
using System.Linq;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Util;

/// <summary>
/// Message(Model <-> Entity) 매퍼
/// </summary>
public class MessageMapper : IModelMapper<MessageEntity, MessageModel>
{
    /// <summary>
    /// Entities -> Models
    /// </summary>
    /// <param name="entities"> Entityies </param>
    /// <returns> Models </returns>
    public List<MessageModel> EntitiesToModels(List<MessageEntity> entities)
    {
        // Select on a null list throws ArgumentNullException; a null element reaches EntityToModel
        // and fails on its first field read.
        return entities.Select(e => EntityToModel(e)).ToList();
    }

    /// <summary>
    /// Entitiy -> Model
    /// </summary>
    /// <param name="entity"> Entity </param>
    /// <returns> Model </returns>
    public MessageModel EntityToModel(MessageEntity entity)
    {
        // Every call builds a fresh model object, and flag is set from msg_flag as well, so both
        // of those model fields start out equal.
        return new MessageModel()
        {
            sn = entity.sn,
            src_id = entity.src_id,
            dst_id = entity.dst_id,
            tag = entity.tag,
            msg = entity.msg,
            kind = entity.kind,
            time_send = entity.time_send,
            time_deliv = entity.time_deliv,
            time_read = entity.time_read,
            msg_flag = entity.msg_flag,
            server_id = entity.server_id,
            geopos_lat = entity.geopos_lat,
            geopos_long = entity.geopos_long,
            geopos_elev = entity.geopos_elev,
            geopos_poslink = entity.geopos_poslink,
            geopos_thumb = entity.geopos_thumb,
            vcard_body = entity.vcard_body,
            file_name = entity.file_name,
            file_uid = entity.file_uid,
            file_size = entity.file_size,
            file_thumb = entity.file_thumb,
            file_upDate = entity.file_upDate,
            file_downDate = entity.file_downDate,
            msg_opt = entity.msg_opt,
            srcname = entity.srcname,
            owner_id = entity.owner_id,
            peer_id = entity.peer_id,
            dstname = entity.dstname,
            parent_id = entity.parent_id,
            msg2 = entity.msg2,
            flag = entity.msg_flag
        };
    }

    public MessageModel EntityToModel(MessageEntity entity, int portal_id)
    {
        // Builds the base copy first and then sets portalID, which the plain overload leaves at
        // its default.
        MessageModel model = EntityToModel(entity);
        model.portalID = portal_id;
        return model;
    }

    /// <summary>
    /// Models -> Entities
    /// </summary>
    /// <param name="models"> Models </param>
    /// <returns> Entities </returns>
    public List<MessageEntity> ModelsToEntities(List<MessageModel> models)
    {
        // Same projection in the other direction; the result is a new list in the same order.
        return models.Select(m => ModelToEntity(m)).ToList();
    }

    /// <summary>
    /// Model -> Entity
    /// </summary>
    /// <param name="model"> Model </param>
    /// <returns> Entity </returns>
    public MessageEntity ModelToEntity(MessageModel model)
    {
        // msg_flag is taken from the model's msg_flag, not from its flag field, so a change made
        // only to flag is not written to the entity.
        return new MessageEntity()
        {
            sn = model.sn,
            src_id = model.src_id,
            dst_id = model.dst_id,
            tag = model.tag,
            msg = model.msg,
            kind = model.kind,
            time_send = model.time_send,
            time_deliv = model.time_deliv,
            time_read = model.time_read,
            msg_flag = model.msg_flag,
            server_id = model.server_id,
            geopos_lat = model.geopos_lat,
            geopos_long = model.geopos_long,
            geopos_elev = model.geopos_elev,
            geopos_poslink = model.geopos_poslink,
            geopos_thumb = model.geopos_thumb,
            vcard_body = model.vcard_body,
            file_name = model.file_name,
            file_uid = model.file_uid,
            file_size = model.file_size,
            file_thumb = model.file_thumb,
            file_upDate = model.file_upDate,
            file_downDate = model.file_downDate,
            msg_opt = model.msg_opt,
            srcname = model.srcname,
            owner_id = model.owner_id,
            peer_id = model.peer_id,
            dstname = model.dstname,
            parent_id = model.parent_id,
            msg2 = model.msg2
        };
    }
}
