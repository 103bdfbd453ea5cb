using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>The parts of a contact's name.</summary>
    public interface IContact
    {
        string Prefix { get; }
        string GivenName { get; }
        string MiddleName { get; }
        string FamilyName { get; }
        string Suffix { get; }
    }

    /// <summary>A labelled value of a contact (phone, email, URL, related name).</summary>
    public interface IContactNormalProperty
    {
        string Name { get; }
        string Value { get; }
    }

    /// <summary>A labelled IM account of a contact.</summary>
    public interface IContactIMProperty
    {
        string Name { get; }
        string Value { get; }
        string ServiceProvider { get; }
    }

    /// <summary>An unlabelled value of a contact (nickname, note).</summary>
    public interface IContactStringProperty
    {
        string Value { get; }
    }

    /// <summary>A labelled postal address of a contact.</summary>
    public interface IAddressProperty
    {
        string Name { get; }
        string Address { get; }
        string Country { get; }
        string Province { get; }
        string City { get; }
        string SubLocality { get; }
        string Street { get; }
        string POBox { get; }
        string PostalCode { get; }
    }

    /// <summary>A labelled organization of a contact.</summary>
    public interface IOrganizationProperty
    {
        string Name { get; }
        string Company { get; }
        string Department { get; }
        string Job { get; }
        string Title { get; }
        string OfficeLocation { get; }
        string CompanyPronunciation { get; }
        string Symbol { get; }
    }

    public interface IContactNormalPropertyList : IEnumerable<IContactNormalProperty>
    {
    }

    public interface IContactIMPropertyList : IEnumerable<IContactIMProperty>
    {
    }

    public interface IContactStringPropertyList : IEnumerable<IContactStringProperty>
    {
    }

    public interface IContactAddressPropertyList : IEnumerable<IAddressProperty>
    {
    }

    public interface IContactOrganizationPropertyList : IEnumerable<IOrganizationProperty>
    {
    }
}
