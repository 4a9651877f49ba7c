/*
 * Declares converting entities to models and back, singly or as lists; one overload also takes a
 * portal_id when it makes a model.
 */
using System.Collections.Generic;

namespace ChatWpfLibrary.Domain.Util;

/// <summary>
/// Model <-> Entity mapper
/// </summary>
public interface IModelMapper<TEntity, TModel>
{
    List<TModel> EntitiesToModels(List<TEntity> entities);

    TModel EntityToModel(TEntity entity);

    TModel EntityToModel(TEntity entity, int portal_id);

    List<TEntity> ModelsToEntities(List<TModel> models);

    TEntity ModelToEntity(TModel model);
}
