/*
 * Unit checks on the entity model that need no running service. They cover change tracking once
 * StartAutoUpdating is on, UpdateChanges merging a source entity into a stored one, CacheKey
 * equality for constraint objects built from ForeignKeyData wraps, ShallowCopy independence, and
 * NormalizeValues turning dates into UTC. Each test builds its own objects, so the tests share no
 * state.
 */
using System;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;

namespace MembershipPlusDataSync.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ChangeTrackingMarksOnlyRealDifferencesAfterAutoUpdatingStarts()
        {
            // Values set in the initializer, before StartAutoUpdating is turned on, are expected
            // not to mark the entity as changed.
            var user = new User { ID = "u1", Username = "ann" };
            Assert.False(user.IsEntityChanged);

            user.StartAutoUpdating = true;
            // Once tracking is on, assigning a value equal to the current one is expected to leave
            // the flag false.
            user.Username = "ann";
            Assert.False(user.IsEntityChanged);

            user.Username = "bob";
            Assert.True(user.IsEntityChanged);

            var detail = new UserDetail { ID = "d1", Photo = new byte[] { 1, 2 } };
            detail.StartAutoUpdating = true;
            // Photo is compared by content, not by reference: a new array with the same bytes
            // counts as no change, while a differing byte counts as a change.
            detail.Photo = new byte[] { 1, 2 };
            Assert.False(detail.IsEntityChanged);
            detail.Photo = new byte[] { 1, 3 };
            Assert.True(detail.IsEntityChanged);
        }

        [Fact]
        public void UpdateChangesLeavesKeyAndNaturalKeyAndMarksOnlyDifferences()
        {
            // Stored has ID 42 and ParentID 40, while source has 7 and 3; every other field is
            // equal.
            var stored = new Role { ID = 42, RoleName = "admin", ApplicationID = "app", ParentID = 40, Description = "d" };
            stored.StartAutoUpdating = true;
            var source = new Role { ID = 7, RoleName = "admin", ApplicationID = "app", ParentID = 3, Description = "d" };

            // The test expects UpdateChanges to keep the stored ID and ParentID and, with nothing
            // else differing, to flag no change.
            stored.UpdateChanges(source);
            Assert.False(stored.IsEntityChanged);
            Assert.Equal(42, stored.ID);
            Assert.Equal(40, stored.ParentID);

            // On the second call only Description differs, so it is expected to be copied over and
            // flagged.
            source.Description = "changed";
            stored.UpdateChanges(source);
            Assert.True(stored.IsEntityChanged);
            Assert.Equal("changed", stored.Description);
        }

        [Fact]
        public void EqualForeignKeysGiveEqualCacheKeys()
        {
            Func<string, int, string, UserGroupSetConstraints> make = (app, type, parent) => new UserGroupSetConstraints
            {
                ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = app },
                GroupTypeIDWrap = new ForeignKeyData<int> { KeyValue = type },
                ParentIDWrap = new ForeignKeyData<string> { KeyValue = parent }
            };
            // Equal wrapped values must give equal keys, and any differing value must give a
            // different key.
            Assert.Equal(make("a", 1, null).CacheKey, make("a", 1, null).CacheKey);
            Assert.NotEqual(make("a", 1, null).CacheKey, make("a", 2, null).CacheKey);
            // A null parent and an empty parent must give different keys.
            Assert.NotEqual(make("a", 1, null).CacheKey, make("a", 1, "").CacheKey);
            // Values containing the '|' character must still give distinct keys when they are
            // split differently across the fields.
            Assert.NotEqual(make("a|b", 1, "c").CacheKey, make("a", 1, "b|c").CacheKey);
        }

        [Fact]
        public void ShallowCopyLeavesOriginalUntouched()
        {
            var message = new ShortMessage { ID = "m1", ReplyToID = "m0", MsgData = new byte[] { 1, 2, 3 } };
            var copy = message.ShallowCopy(false, false);
            // The copy carries over ReplyToID.
            Assert.Equal("m0", copy.ReplyToID);

            copy.ReplyToID = "other";
            // The array is changed through the copy; the asserts below expect the original's bytes
            // to stay as they were, so MsgData is not shared.
            copy.MsgData[0] = 9;
            Assert.Equal("m0", message.ReplyToID);
            Assert.Equal(1, message.MsgData[0]);
        }

        [Fact]
        public void NormalizeValuesStoresDatesAsUtc()
        {
            var history = new UsersRoleHistory { ChangeDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local) };
            history.NormalizeValues();
            Assert.Equal(DateTimeKind.Utc, history.ChangeDate.Kind);
            // The stored value must equal ToUniversalTime of the same local time, not just carry a
            // Utc kind.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local).ToUniversalTime(), history.ChangeDate);
        }
    }
}
