/*
 * Checks helpers from Autodesk.ProcessPower.Common against framework behaviour. Encryption is
 * compared with Aes, SHA1 and MD5 results. The named collection is checked for order,
 * case-insensitive lookup and Owner tracking. The differences map is checked for keys that compare
 * by value, and StringCollectionEqualityComparer for order-sensitive equality.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.ProcessPower.Common;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// A minimal concrete item, because the collection stores PnPCollectionItem subclasses.
    /// </summary>
    class Item : PnPCollectionItem
    {
        public Item( string name ) : base( name ) { }
    }

    static StringCollection Strings( params string[] values )
    {
        var c = new StringCollection();
        c.AddRange( values );
        return c;
    }

    [Fact]
    public void AesRoundTripsAsBytesAndHex()
    {
        // Aes.Create makes a random key and IV, so each run encrypts with new values.
        using ( var aes = Aes.Create() )
        {
            // The non-ASCII character checks that text is encoded as UTF-8 and not as one byte per
            // character.
            string text = "Pump P-101 \u00fc";
            byte[] enc = Encryption.EncryptStringToBytes( text, aes.Key, aes.IV );
            byte[] plain = Encoding.UTF8.GetBytes( text );
            // Ciphertext must match Aes's default encryptor over the UTF-8 bytes, including its
            // padding.
            Assert.Equal( aes.CreateEncryptor().TransformFinalBlock( plain, 0, plain.Length ), enc );
            Assert.Equal( text, Encryption.DecryptStringFromBytes( enc, aes.Key, aes.IV ) );
            string hex = Encryption.EncryptStringToString( text, aes.Key, aes.IV );
            // The hex form is uppercase with no separators, matching BitConverter without dashes.
            Assert.Equal( BitConverter.ToString( enc ).Replace( "-", "" ), hex );
            Assert.Equal( text, Encryption.DecryptStringFromString( hex, aes.Key, aes.IV ) );
            Assert.Equal( text, Encryption.DecryptStringFromString( "0x" + hex, aes.Key, aes.IV ) );
            // An odd-length hex string must throw ArgumentException.
            Assert.Throws<ArgumentException>( () => Encryption.DecryptStringFromString( hex.Substring( 1 ), aes.Key, aes.IV ) );
            // Empty plain text is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>( () => Encryption.EncryptStringToBytes( "", aes.Key, aes.IV ) );
        }
    }

    [Fact]
    public void HashesAsSha1HexAndMd5Guid()
    {
        // Both a short input and a 150-character input must hash the same as the framework does.
        foreach ( string input in new[] { "abc", new string( 'p', 150 ) } )
        {
            // The expected hashes use Encoding.Default bytes, not UTF-8.
            byte[] bytes = Encoding.Default.GetBytes( input );
            using ( var sha1 = SHA1.Create() )
                Assert.Equal( BitConverter.ToString( sha1.ComputeHash( bytes ) ).Replace( "-", "" ), Encryption.ComputeHashString( input ) );
            using ( var md5 = MD5.Create() )
                Assert.Equal( new Guid( md5.ComputeHash( bytes ) ), Encryption.ComputeHashGuid( input ) );
        }
    }

    [Fact]
    public void NamedCollectionKeepsOrderAndFindsByName()
    {
        var coll = new PnPGenericNamedCollection<Item>();
        var items = new[] { new Item( "Pump" ), new Item( "Valve" ), new Item( "Tank" ) };
        foreach ( Item item in items )
            coll.Add( item );
        // Enumeration follows insertion order.
        Assert.Equal( items, coll );
        Assert.Same( items[1], coll["VALVE"] );
        // Add sets Owner to the collection, and Remove and Clear set it back to null.
        Assert.Same( coll, items[0].Owner );
        Assert.True( coll.Remove( "pump" ) );
        Assert.Null( items[0].Owner );
        Assert.Equal( items.Skip( 1 ), coll );
        coll.Clear();
        Assert.Empty( coll );
        Assert.Null( items[2].Owner );
    }

    [Fact]
    public void DuplicateNameIgnoringCaseIsRejected()
    {
        var coll = new PnPGenericNamedCollection<Item> { new Item( "Pump" ) };
        // Assert.Throws needs exactly System.Exception. The collection keeps only the first item.
        Assert.Throws<Exception>( () => coll.Add( new Item( "PUMP" ) ) );
        Assert.Single( coll );
        Assert.False( coll.Contains( "Valve" ) );
    }

    [Fact]
    public void DifferencesFindCellsByEqualKeys()
    {
        var diffs = new PnPDifferances();
        var value = new MapCellValue( "4in" );
        diffs.Add( new MapCellKey( "P-1", "Size" ), value );
        // A new key with the same values finds the stored cell, so keys compare by value.
        Assert.Same( value, diffs.FindCellValue( new MapCellKey( "P-1", "Size" ) ) );
        // A missing key gives null from the indexer rather than throwing.
        Assert.Null( diffs[new MapCellKey( "P-1", "Tag" )] );
        // Adding an equal key a second time throws ArgumentException.
        Assert.Throws<ArgumentException>( () => diffs.Add( new MapCellKey( "P-1", "Size" ), value ) );
    }

    [Fact]
    public void StringCollectionsEqualOnlyInSameOrder()
    {
        var cmp = new StringCollectionEqualityComparer();
        StringCollection ab = Strings( "a", "b" ), ba = Strings( "b", "a" );
        Assert.True( cmp.Equals( ab, Strings( "a", "b" ) ) );
        Assert.False( cmp.Equals( ab, ba ) );
        // Comparison is case-sensitive, so "A" differs from "a".
        Assert.False( cmp.Equals( ab, Strings( "A", "b" ) ) );
        // Reordered collections share a hash code even though they are not equal. That still fits
        // Equals, which only needs equal collections to hash alike.
        Assert.Equal( cmp.GetHashCode( ab ), cmp.GetHashCode( ba ) );
    }
}
