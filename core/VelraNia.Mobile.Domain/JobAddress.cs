/*
 * Stores a job's postal address and formats it for display. Address joins every part with spaces,
 * and StreetDisplay and CountryDisplay clean a single part each. CityStateZip builds a city line
 * that is cached after its first read.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Domain
{
    public class JobAddress : IDataAccessCompare<JobAddress>
    {
        private string? _citStateZip = null;

        [PrimaryKey]
        [AutoIncrement]
        public int JobAddressId { get; set; }
        public int JobId { get; set; }
        public string? Street { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? PostalCode { get; set; }
        public string? Country { get; set; }
        
        /// <summary>
        /// Null parts concatenate as empty text, so missing parts leave runs of spaces inside the
        /// result. Only Constants.Common.NewLine occurrences are replaced, and only the ends are
        /// trimmed.
        /// </summary>
        [Ignore]
        public string? Address => (Street + " " + City + " " + State + " " + PostalCode + " " + Country).Replace(Constants.Common.NewLine, Constants.Common.Space).Trim();
        
        [Ignore]
        public string? StreetDisplay {
            get
            {
                // A null or whitespace-only part gives an empty string. Otherwise each
                // Constants.Common.NewLine becomes Constants.Common.Space before trimming;
                // CountryDisplay follows the same steps.
                if (!string.IsNullOrWhiteSpace(Street))
                    return Street!.Replace(Constants.Common.NewLine, Constants.Common.Space).Trim();
                return string.Empty;
            }
        }
        
        [Ignore]
        public string? CountryDisplay 
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Country))
                    return Country!.Replace(Constants.Common.NewLine, Constants.Common.Space).Trim();
                return string.Empty;
            }
        }
        
        [Ignore]
        public string? CityStateZip
        {
            get
            {
                // Cached in _citStateZip on the first read, so later field edits are not picked
                // up. State and PostalCode are joined with Constants.Common.Space, then placed
                // after City with Constants.Common.CommaSpace. With City Austin, State TX and
                // PostalCode 78701, the parts are Austin and TX 78701; blank parts are dropped.
                if (_citStateZip is null)
                {
                    var cityStateZip = new List<string>();
                    var stateZip = new List<string>();
                    if (!string.IsNullOrWhiteSpace(City))
                        cityStateZip.Add(City!.Trim());
                    
                    if (!string.IsNullOrWhiteSpace(State))
                        stateZip.Add(State!.Trim());
                    
                    if (!string.IsNullOrWhiteSpace(PostalCode))
                        stateZip.Add(PostalCode!.Trim());
                    
                    if(stateZip.Count > 0)
                        cityStateZip.Add(string.Join(Constants.Common.Space, stateZip));
                    
                    _citStateZip = string.Join(Constants.Common.CommaSpace, cityStateZip);
                }
                return _citStateZip;
            }
        }

        /// <summary>
        /// Only the five address parts are compared; JobAddressId and JobId are not.
        /// </summary>
        public bool AreDifferent(JobAddress data)
        {
            return Street != data.Street ||
                   City != data.City ||
                   State != data.State ||
                   PostalCode != data.PostalCode ||
                   Country != data.Country;
        }
    }
}
