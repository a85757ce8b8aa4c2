// The feed functions that GetStreamAdapter calls (a classic script: load it after getstream.js, which defines
// the global `stream`). Reads go straight from here to the feed service with the user's stream token;
// new notifications arrive over its realtime connection and are handed to HomeStack.OnNotificationEvent.
window.valtaVanFeedSettings = window.valtaVanFeedSettings || {
    apiKey: 'valtavan-feed-key',
    appId: '1001',
    apiUrl: 'http://127.0.0.1:5080/api/',
    fayeUrl: 'http://127.0.0.1:5080/faye'
};

// getstream.js's browser build names the global `process` when it makes its user agent for each request,
// which throws in a browser that has none.
window.process = window.process || { env: {} };

(function () {
    let client = null;
    let notificationFeed = null;

    function connected() {
        if (!client) {
            throw new Error('connectClient has not been called');
        }
        return client;
    }

    function toFeedItem(activity) {
        return {
            id: activity.id,
            author: activity.actor,
            object: activity.object,
            foreign_id: activity.foreign_id,
            calories: activity.calories || 0,
            protein: activity.protein || 0,
            carbs: activity.carbs || 0,
            fat: activity.fat || 0
        };
    }

    function toNotificationItem(activity) {
        return { verb: activity.verb, object: activity.object, foreign_id: activity.foreign_id };
    }

    function pageOptions(limit, lastId) {
        const options = { limit: limit };
        if (lastId) {
            options.id_lt = lastId;
        }
        return options;
    }

    async function readFeedItems(slug, id, limit, lastId) {
        try {
            const response = await connected().feed(slug, id).get(pageOptions(limit, lastId));
            return JSON.stringify((response.results || []).map(toFeedItem));
        } catch (error) {
            console.error('Feed read failed', error && error.message || error);
            return '[]';
        }
    }

    window.connectClient = function (dotnetRef, username, token) {
        const settings = window.valtaVanFeedSettings;
        if (notificationFeed) {
            notificationFeed.unsubscribe();
            notificationFeed = null;
        }
        try {
            client = stream.connect(settings.apiKey, token, settings.appId, {
                urlOverride: { api: settings.apiUrl },
                fayeUrl: settings.fayeUrl
            });
            notificationFeed = client.feed('notification', username);
            notificationFeed.subscribe(function (message) {
                const activities = (message && message.new) || [];
                if (activities.length > 0) {
                    dotnetRef.invokeMethodAsync('OnNotificationEvent', JSON.stringify(activities.map(toNotificationItem)));
                }
            });
        } catch (error) {
            console.error('Feed connection failed', error && error.message || error);
        }
    };

    window.isFollowing = async function (myUsername, theirUsername) {
        try {
            const response = await connected().feed('timeline', myUsername).following({ filter: ['user:' + theirUsername] });
            return (response.results || []).length > 0;
        } catch (error) {
            console.error('Follow check failed', error && error.message || error);
            return false;
        }
    };

    window.getActivitiesFromHomeFeed = function (username, limit, lastId) {
        return readFeedItems('timeline', username, limit, lastId);
    };

    window.getActivitiesFromTagFeed = function (tag, limit, lastId) {
        return readFeedItems('tag', tag, limit, lastId);
    };

    window.getActivitiesFromNotificationFeed = async function (username, limit, lastId, markSeen) {
        try {
            const options = pageOptions(limit, lastId);
            if (markSeen) {
                options.mark_seen = true;
            }
            const response = await connected().feed('notification', username).get(options);
            return JSON.stringify((response.results || []).map(function (group) {
                return {
                    id: group.id,
                    verb: group.verb,
                    is_seen: group.is_seen,
                    created_at: group.created_at,
                    activities: (group.activities || []).map(toNotificationItem)
                };
            }));
        } catch (error) {
            console.error('Notification read failed', error && error.message || error);
            return '[]';
        }
    };
})();
