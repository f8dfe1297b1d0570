/*
 * Checks the keyed indexers of the NHance wrapper classes. Item slots replace their entry when a
 * key is set again and remove it when set to null. Game-object slots keep null entries, and their
 * Clear destroys the objects. A bone slot keeps its Setup when its transform is set to null and
 * disappears only on Remove. Reading a missing item-to-bone key adds a None entry.
 */
using NHance.Assets.Scripts;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.Scripts.Items;
using NHance.Assets.StylizedCharacter.Scripts;
using NHance.Assets.StylizedCharacter.Scripts.Wrappers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The NHance wrappers' keyed lookups.
    /// </summary>
    public class ItemMapTests
    {
        [Fact]
        public void KeyedLookupsReplaceRemoveAndClearAsDocumented()
        {
            TestGame.Reset();
            var items = new ItemWrapperHandler();
            var sword = new NHItem();
            items[ItemTypeEnum.Weapon] = new NHItem();
            items[ItemTypeEnum.Weapon] = sword;
            Assert.Same(sword, items[ItemTypeEnum.Weapon]);
            // Setting the same key twice replaces the entry instead of adding a second one.
            Assert.Single(items._list);
            items[ItemTypeEnum.Weapon] = null;
            Assert.Empty(items._list);

            var objects = new GameObjectByItemTypeWrapper();
            var helmet = new GameObject("Helmet");
            objects[ItemTypeEnum.Helmet] = helmet;
            objects[ItemTypeEnum.Armor] = null;
            // A null value still takes a cache entry, so two entries are counted.
            Assert.Equal(2, objects._cache.Count);
            objects.Clear();
            Assert.Empty(objects._cache);
            // The helmet compares equal to null under Unity's overloaded ==, so Clear destroyed
            // it.
            Assert.True(helmet == null);

            var bones = new GameObjectByBoneTypeWrapper();
            var hand = new GameObject("Hand").transform;
            bones[BoneType.LeftHand] = hand;
            var setup = bones.Get(BoneType.LeftHand).Setup;
            bones[BoneType.LeftHand] = null;
            // Nulling the transform keeps the same Setup object.
            Assert.Same(setup, bones.Get(BoneType.LeftHand).Setup);
            Assert.Null(bones[BoneType.LeftHand]);
            bones.Remove(BoneType.LeftHand);
            Assert.Null(bones.Get(BoneType.LeftHand));

            var matches = new ItemTypeToBoneTypeWrapper();
            // Reading the missing key already creates its entry with None, and setting it later
            // changes that entry in place.
            Assert.Equal(BoneType.None, matches[ItemTypeEnum.Shield]);
            Assert.Single(matches.list);
            matches[ItemTypeEnum.Shield] = BoneType.RightHand;
            Assert.Equal(BoneType.RightHand, matches[ItemTypeEnum.Shield]);
            Assert.Single(matches.list);
        }
    }
}
