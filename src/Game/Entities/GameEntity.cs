/*
 * Models a game object as a list of arbitrary module objects, plus a renderer, a spatial module,
 * an entity manager and a lifecycle state. Modules are kept in insertion order, and lookups return
 * matches by runtime type. Modules that implement the listener interfaces are notified when the
 * manager or the state changes. Disposal disposes and detaches the modules and resets the
 * references, and a static counter tracks instances that have not yet been finalized.
 */
using System.Linq;
using GalsaNia.Core.Game.Entities.Modules;

namespace GalsaNia.Core.Game.Entities
{
	using System;
	using System.Collections.Generic;

	public class GameEntity : IDisposable
	{
		/// <summary>
		/// Incremented in every constructor and decremented only in the finalizer, so Dispose does
		/// not lower it. Interlocked is used because finalizers run on their own thread.
		/// </summary>
		public static int InstanceCount = 0;

		public GameEntity()
		{
			System.Threading.Interlocked.Increment(ref InstanceCount);
		}

		private IRenderModule _renderer = null;

		/// <summary>
		/// The Pipeline Renderer used by this entity.
		/// </summary>
		public IRenderModule Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = value;
				if(_renderer != null)
				{
					// The renderer is linked back to this entity but is not stored in _modules, so
					// the module lookups below never find it.
					_renderer.Owner = this;
				}
			}
		}

		/// <summary>
		/// Spatial module that handles the world cell position.
		/// </summary>
		public ISpatialModule Spatial { get; set; }

		private IEntityManager _entityManager = new NullEntityManager();

		/// <summary>
		/// The entity manager of this entity. Should never be null, so if
		/// null is passed, a new NullEntityManager is used.
		/// </summary>
		public IEntityManager EntityManager
		{
			get { return _entityManager; }

			set
			{
				var oldManager = _entityManager;
				// Listeners get the previous manager as the argument and read the new one back
				// from this property; they are called even when the new value is the same object.
				_entityManager = value ?? new NullEntityManager();
				foreach(var listener in _modules.OfType<IGameEntityManagerListener>())
				{
					listener.OnNewEntityManager(oldManager);
				}
			}
		}

		private GameEntityState _currentState = GameEntityState.Undefined;

		public GameEntityState CurrentState
		{
			get { return _currentState; }
			set
			{
				var oldState = _currentState;
				_currentState = value;
				foreach(var listener in _modules.OfType<IGameEntityStateListener>())
				{
					listener.OnEntityStateChanged(oldState, _currentState);
				}
			}
		}

		private readonly List<object> _modules = new List<object>();

		[NonSerialized]
		private bool _disposed = false;

		public bool Disposed
		{
			get { return _disposed; }
		}

		public void AddModule(object module)
		{
			// Modules may be any object, and only IGameEntityModule ones are told their owner.
			// Duplicates are not checked, so the same module can be added twice.
			if(module is IGameEntityModule)
			{
				(module as IGameEntityModule).Owner = this;
			}

			_modules.Add(module);
		}

		public bool HasModule(Type t)
		{
			var mCount = _modules.Count;
			//Avoid as its difficult to optimize "as"
			for(int j = 0; j < mCount; j++)
			{
				var m = _modules[j];
				// IsInstanceOfType also matches subclasses and implemented interfaces, and the
				// first match in insertion order wins.
				if(t.IsInstanceOfType(m))
					return true;
			}
            
			return false;
		}

		public bool HasModule<T>()
		{
			return HasModule(typeof(T));
		}

		public bool HasModule<T>(out T tModule)
		{
			Type t = typeof(T);
			var mCount = _modules.Count;
			//Avoid as its difficult to optimize "as"
			for(int j = 0; j < mCount; j++)
			{
				var m = _modules[j];
				if(t.IsInstanceOfType(m))
				{
					tModule = (T)m;
					return true;
				}
			}

			// With no match, tModule is null for reference types and the zero value for value
			// types.
			tModule = default(T);
			return false;
		}

		/// <summary>
		/// Runs lazily: the count is read when enumeration starts, so modules added during
		/// enumeration are not yielded.
		/// </summary>
		public System.Collections.Generic.IEnumerable<T> GetModules<T>()
		{
			var mCount = _modules.Count;
			for(int j = 0; j < mCount; j++)
			{
				var module = _modules[j];
				if(module is T)
					yield return (T)module;
			}
		}

		public T GetModule<T>()
		{
			var mCount = _modules.Count;
			for(int j = 0; j < mCount; j++)
			{
				var module = _modules[j];
				if(module is T)
					return (T)module;
			}

			return default(T);
		}

		public void RemoveModules<T>()
		{
			// GetModules is enumerated to the end before RemoveAll changes the list, so the list
			// is not altered during enumeration.
			foreach(var module in this.GetModules<T>())
			{
				if(module is IDisposable)
					(module as IDisposable).Dispose();

				if(module is IGameEntityModule)
					(module as IGameEntityModule).Owner = null;
			}
			_modules.RemoveAll(m => m is T);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes all GameEntityModules. Otherwise does nothing.
		/// </summary>
		protected virtual void Dispose(bool explicitCall)
		{
			if(_disposed)
				return;

			if(explicitCall)
			{
				// Modules are disposed, then detached, then dropped. Because the list is cleared
				// before EntityManager is reset, no manager listener is notified during disposal.
				foreach(var m in _modules.OfType<IDisposable>())
					m.Dispose();

				foreach(var m in _modules.OfType<IGameEntityModule>())
					m.Owner = null;

				_modules.Clear();
				EntityManager = null;
				Renderer = null;
				Spatial = null;



			}
			_disposed = true;
			// The state is written to the field directly, so no state listener is called. After a
			// finalizer call (explicitCall false), only these two fields change and the modules
			// are left untouched.
			_currentState = GameEntityState.Undefined;
		}

		/// <summary>
		/// Use it only to count unclaimed GameEntities. The explicit call disposal should always
		/// be made in order to avoid unwanted (and inaccurate) finalizations.
		/// </summary>
		~GameEntity()
		{
			System.Threading.Interlocked.Decrement(ref InstanceCount);
			Dispose(false);
		}

		/// <summary>
		/// A null object implementation of IEntityManager for the default GameEntity entity manager.
		/// </summary>
		private class NullEntityManager : IEntityManager, IDisposable
		{
			/// <summary>
			/// This is a null object: mutators ignore their input, and every query returns an empty
			/// sequence or null.
			/// </summary>
			public void AddEntity(GameEntity ent)
			{
			}

			public IEnumerable<GameEntity> GetEntitiesOfRendererLayer(string layer)
			{
				return Enumerable.Empty<GameEntity>();
			}

			public IEnumerable<GameEntity> GetEntities()
			{
				return Enumerable.Empty<GameEntity>();
			}

			public void AddEntities(IEnumerable<GameEntity> entities, string layer)
			{
			}

			public void RemoveEntities(IEnumerable<GameEntity> entities)
			{
			}

			public void RemoveAllEntities()
			{
			}

			public IEnumerable<GameEntity> GetEntitiesOfType(GameEntityType type)
			{
				return GetEntities();
			}

			public GameEntity GetGroundEntity(Cell cell)
			{
				return null;
			}

			public IEnumerable<GameEntity> GetEntitiesAt(Cell cell)
			{
				return GetEntities();
			}

			public IEnumerable<GameEntity> GetNonGroundEntitiesAt(Cell cell, bool ignoreAgents = false)
			{
				return GetEntities();
			}

			public IEnumerable<GameEntity> GetLayerEntitiesAt(Cell cell, string layerName)
			{
				return GetEntities();
			}

			public IEnumerable<GameEntity> GetNonGroundEntitiesAtOfTypes(Cell cell, params GameEntityType[] types)
			{
				return GetEntities();
			}

			public void RemoveEntity(GameEntity entity)
			{}

			public void Dispose()
			{}

			public void AddStaticEntity(GameEntity entity)
			{}

			public void RemoveStaticEntity(GameEntity entity)
			{}

			public IEnumerable<GameEntity> GetStaticEntities()
			{
				return Enumerable.Empty<GameEntity>();
			}

			public IEnumerable<GameEntity> GetEntitiesOfTypes(params GameEntityType[] types)
			{
				return Enumerable.Empty<GameEntity>();
			}

			public GameEntityType GetGameEntityType(GameEntity entity)
			{
				return null;
			}
		}
	}
}
