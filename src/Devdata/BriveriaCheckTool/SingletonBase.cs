/*
 * Generic lazy singletons: the first read of Instance builds the object by reflection, even
 * through a non-public parameterless constructor, and later reads return that same object. The
 * two-parameter form creates a CT but exposes it as IT. Lazy<T> in its default mode makes creation
 * thread-safe.
 */
using System;

namespace AluCheckTool
{
    public abstract class SingletonBase<T> where T : class
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => CreateSingletonInstance());

        public static T Instance
        {
            get { return _instance.Value; }
        }

        private static T CreateSingletonInstance()
        {
            // Passing true lets Activator call a private constructor, which is how BIEvent keeps
            // its constructor private.
            return Activator.CreateInstance(typeof(T), true) as T;
        }

        protected SingletonBase()
        {
        }
    }

    public abstract class SingletonBase<IT, CT> where IT : class where CT : IT
    {
        private static readonly Lazy<IT> _instance = new Lazy<IT>(() => CreateSingletonInstance());

        public static IT Instance
        {
            get { return _instance.Value; }
        }

        private static IT CreateSingletonInstance()
        {
            return Activator.CreateInstance(typeof(CT), true) as IT;
        }

        protected SingletonBase()
        {
        }
    }
}
