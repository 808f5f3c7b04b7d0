/*
 * Registers the connector's event handlers with dependency injection and adds a
 * ConnectorFeatureProvider to MVC's application part manager, returning the same builder for
 * chaining. The four overloads differ only in how many handler types the caller supplies: five,
 * four, three or two. Each slot left out is filled with the matching NotImplemented handler, so
 * all five handler interfaces the controller's constructor needs are registered whichever overload
 * is used.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Evvitor.Service.Core.Connector
{
    public static class ConnectorService
    {
        /// <summary>
        /// Full form: the caller supplies all five handlers, including those for updated and
        /// element events.
        /// </summary>
        public static IMvcBuilder AddConnectorService<TLinkedEventHandler, TUnlinkedEventHandler, TUpdatedEventHandler,
                TTokenCreatedEventHandler, TElementEventHandler>(this IMvcBuilder builder)
            where TLinkedEventHandler : class, ILinkedEventHandler
            where TUnlinkedEventHandler : class, IUnlinkedEventHandler
            where TUpdatedEventHandler : class, IUpdatedEventHandler
            where TTokenCreatedEventHandler : class, ITokenCreatedEventHandler
            where TElementEventHandler : class, IElementEventHandler
        {
            // A null builder throws before anything is registered, so no partial registration is
            // left behind.
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            // Transient lifetime makes the container create a new handler each time one is
            // resolved, so state kept in a handler field does not carry over between controller
            // instances.
            builder.Services
                .AddTransient<ILinkedEventHandler, TLinkedEventHandler>()
                .AddTransient<IUnlinkedEventHandler, TUnlinkedEventHandler>()
                .AddTransient<IUpdatedEventHandler, TUpdatedEventHandler>()
                .AddTransient<ITokenCreatedEventHandler, TTokenCreatedEventHandler>()
                .AddTransient<IElementEventHandler, TElementEventHandler>();

            // The lambda runs against the ApplicationPartManager; each call of any overload adds
            // one more ConnectorFeatureProvider instance.
            builder.ConfigureApplicationPartManager(m =>
                m.FeatureProviders.Add(new ConnectorFeatureProvider()));

            return builder;
        }

        /// <summary>
        /// Without an updated handler, systemUpdated events reach
        /// NotImplementedUpdatedEventHandler, whose NotSupportedException escapes the controller
        /// action.
        /// </summary>
        public static IMvcBuilder AddConnectorService<TLinkedEventHandler, TUnlinkedEventHandler,
                TTokenCreatedEventHandler, TElementEventHandler>(this IMvcBuilder builder)
            where TLinkedEventHandler : class, ILinkedEventHandler
            where TUnlinkedEventHandler : class, IUnlinkedEventHandler
            where TTokenCreatedEventHandler : class, ITokenCreatedEventHandler
            where TElementEventHandler : class, IElementEventHandler
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            builder.Services
                .AddTransient<ILinkedEventHandler, TLinkedEventHandler>()
                .AddTransient<IUnlinkedEventHandler, TUnlinkedEventHandler>()
                .AddTransient<IUpdatedEventHandler, NotImplementedUpdatedEventHandler>()
                .AddTransient<ITokenCreatedEventHandler, TTokenCreatedEventHandler>()
                .AddTransient<IElementEventHandler, TElementEventHandler>();

            builder.ConfigureApplicationPartManager(m =>
                m.FeatureProviders.Add(new ConnectorFeatureProvider()));

            return builder;
        }

        /// <summary>
        /// With no element handler, any event type other than the four system events reaches
        /// NotImplementedElementEventHandler and throws.
        /// </summary>
        public static IMvcBuilder AddConnectorService<TLinkedEventHandler, TUnlinkedEventHandler,
                TTokenCreatedEventHandler>(this IMvcBuilder builder)
            where TLinkedEventHandler : class, ILinkedEventHandler
            where TUnlinkedEventHandler : class, IUnlinkedEventHandler
            where TTokenCreatedEventHandler : class, ITokenCreatedEventHandler
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            builder.Services
                .AddTransient<ILinkedEventHandler, TLinkedEventHandler>()
                .AddTransient<IUnlinkedEventHandler, TUnlinkedEventHandler>()
                .AddTransient<IUpdatedEventHandler, NotImplementedUpdatedEventHandler>()
                .AddTransient<ITokenCreatedEventHandler, TTokenCreatedEventHandler>()
                .AddTransient<IElementEventHandler, NotImplementedElementEventHandler>();

            builder.ConfigureApplicationPartManager(m =>
                m.FeatureProviders.Add(new ConnectorFeatureProvider()));

            return builder;
        }

        /// <summary>
        /// Only linked and unlinked handlers are supplied, so token-created, updated and element
        /// events all reach NotImplemented handlers that throw.
        /// </summary>
        public static IMvcBuilder AddConnectorService<TLinkedEventHandler, TUnlinkedEventHandler>(
                this IMvcBuilder builder)
            where TLinkedEventHandler : class, ILinkedEventHandler
            where TUnlinkedEventHandler : class, IUnlinkedEventHandler
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            builder.Services
                .AddTransient<ILinkedEventHandler, TLinkedEventHandler>()
                .AddTransient<IUnlinkedEventHandler, TUnlinkedEventHandler>()
                .AddTransient<IUpdatedEventHandler, NotImplementedUpdatedEventHandler>()
                .AddTransient<ITokenCreatedEventHandler, NotImplementedTokenCreatedEventHandler>()
                .AddTransient<IElementEventHandler, NotImplementedElementEventHandler>();

            builder.ConfigureApplicationPartManager(m =>
                m.FeatureProviders.Add(new ConnectorFeatureProvider()));

            return builder;
        }
    }
}
