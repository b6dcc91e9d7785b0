/*
 * Turns a customer's Stripe subscriptions into three usage limits on the Customer: the maximum
 * active listings, eBay accounts and sites. ProcessStripeSubscriptions walks the subscriptions and
 * skips any that are not active or trialing. It maps each remaining price id to a
 * SubscriptionLevelEnum, keeps the greatest level, and sums the monthly amounts of the Enterprise
 * levels. It then passes the level and that total to FinalizeSubscriptionBasedOnSubscriptionLevel.
 * The Plan1 to Plan4 methods are separate tables that write the limits from the level and, in
 * Plans 2 to 4, from the enterprise total. FinalizeSubscriptionBasedOnNumberOfActiveListings
 * instead tiers the limits by a single amount and rebuilds the feature list; every method changes
 * the customer in place.
 */
using System;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        #region Private functions

        /// <summary>
        /// Sets all three limits from CurrentSubscriptionLevel alone, testing the levels from the
        /// highest down. Only Diamond, Platinum, Gold, Silver and Bronze have their own branch. Any
        /// other level, including Beginner and every Enterprise level, gets the last branch's 100
        /// listings, one account and one site. Each branch writes all three fields, so no earlier
        /// limit survives the call.
        /// </summary>
        private static void FinalizeSubscriptionBasedOnSubscriptionLevelPlan1(Customer customer)
        {
            if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                // int.MaxValue serves as the unlimited value here, since an int count can never
                // exceed it.
                customer.MaxNbrOfActiveListingsAllowed = int.MaxValue;
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                //Platinum
                customer.MaxNbrOfActiveListingsAllowed = 25000;
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                //Gold
                customer.MaxNbrOfActiveListingsAllowed = 2500;
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                //Silver
                customer.MaxNbrOfActiveListingsAllowed = 1000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 1;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                //Bronze
                customer.MaxNbrOfActiveListingsAllowed = 500;
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
            }
            else
            {
                //free
                customer.MaxNbrOfActiveListingsAllowed = 100;
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
            }
        }


        /// <summary>
        /// The level chooses the account and site limits. Only Enterprise125 reads the enterprise
        /// total, which decides its listing cap, and for every other level that parameter is
        /// ignored. The other Enterprise levels have no branch here and fall through to the final
        /// else, which sets 250 listings, one account and one site.
        /// </summary>
        private static void FinalizeSubscriptionBasedOnSubscriptionLevelPlan2(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
        {
            if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Enterprise125)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;

                // The thresholds are checked from the highest down, so the first match wins. For
                // example, three Enterprise125 subscriptions sum to 375: that fails the 500 test
                // and passes the 300 test, giving 500000 listings. A total under 150, such as a
                // single 125, reaches the else and gets 100000.
                if (totalMonthlySubscriptionAmountForEnterprise >= 500)
                {
                    customer.MaxNbrOfActiveListingsAllowed = int.MaxValue;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 300)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 500000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 250)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 400000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 200)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 300000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 150)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 200000;
                }
                else
                {
                    customer.MaxNbrOfActiveListingsAllowed = 100000;
                }
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                // In this table Diamond has unlimited accounts and sites but a listing cap of
                // 50000, whereas Plan1 makes all three Diamond limits unlimited.
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;

                customer.MaxNbrOfActiveListingsAllowed = 50000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;

                customer.MaxNbrOfActiveListingsAllowed = 25000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 3;

                customer.MaxNbrOfActiveListingsAllowed = 10000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 5000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 2500;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Beginner)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 1000;
            }
            else
            {
                // This is the fallback for any level not named above, including whatever value
                // CurrentSubscriptionLevel holds when no paid level was raised.
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 250;
            }
        }

  /// <summary>
  /// This has the same branch shape as Plan2 but different figures. Enterprise125 gets unlimited
  /// accounts and sites, and its listing cap again depends on the enterprise total. The other
  /// Enterprise levels are not matched and fall to the final else.
  /// </summary>
  private static void FinalizeSubscriptionBasedOnSubscriptionLevelPlan3(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
        {
            if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Enterprise125)
            {
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;

                if (totalMonthlySubscriptionAmountForEnterprise >= 500)
                {
                    // 2147483647 is int.MaxValue. For example, a total of 375 passes the 300 test
                    // and gets 400000, while a single Enterprise125 totalling 125 reaches the else
                    // and gets 50000.
                    customer.MaxNbrOfActiveListingsAllowed = 2147483647;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 300)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 400000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 250)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 300000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 200)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 200000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 150)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 100000;
                }
                else
                {
                    customer.MaxNbrOfActiveListingsAllowed = 50000;
                }
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                // From Diamond down, these non-enterprise values are identical to the level
                // branches in Plan4, so a change to one table does not reach the other.
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;

                customer.MaxNbrOfActiveListingsAllowed = 25000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 5;

                customer.MaxNbrOfActiveListingsAllowed = 10000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 5000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 2500;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 1000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Beginner)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 500;
            }
            else
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 250;
            }
        }

        /// <summary>
        /// Unlike the other tables, this one is internal. The enterprise total is tested before the
        /// level. Any total of 150 or more picks the tier from the amount alone, whatever
        /// CurrentSubscriptionLevel says. Below 150 the level chain decides, and because no
        /// Enterprise level appears there, such a customer lands on the fallback.
        /// </summary>
        internal static void FinalizeSubscriptionBasedOnSubscriptionLevelPlan4(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
        {
            // For example, Enterprise250 plus Enterprise200 sum to 450. That fails the 2000, 1500,
            // 1000 and 500 tests and passes 400, giving 40 accounts, 20 sites and 400000 listings.
            // A single Enterprise125 totals 125, so it skips this block entirely and goes to the
            // level checks.
            if (totalMonthlySubscriptionAmountForEnterprise >= 150)
            {
                if (totalMonthlySubscriptionAmountForEnterprise >= 2000)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 50;
                    // From 500 upward, sites are unlimited and accounts stay at 50; only the
                    // listing cap grows with the amount.
                    customer.MaxNbrOfSitesAllowed = int.MaxValue;
                    customer.MaxNbrOfActiveListingsAllowed = 3000000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 1500)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 50;
                    customer.MaxNbrOfSitesAllowed = int.MaxValue;
                    customer.MaxNbrOfActiveListingsAllowed = 2000000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 1000)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 50;
                    customer.MaxNbrOfSitesAllowed = int.MaxValue;
                    customer.MaxNbrOfActiveListingsAllowed = 1000000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 500)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 50;
                    customer.MaxNbrOfSitesAllowed = int.MaxValue;
                    customer.MaxNbrOfActiveListingsAllowed = 500000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 400)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 40;
                    customer.MaxNbrOfSitesAllowed = 20;
                    customer.MaxNbrOfActiveListingsAllowed = 400000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 300)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 30;
                    customer.MaxNbrOfSitesAllowed = 15;
                    customer.MaxNbrOfActiveListingsAllowed = 300000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 250)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 25;
                    customer.MaxNbrOfSitesAllowed = 15;
                    customer.MaxNbrOfActiveListingsAllowed = 200000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 200)
                {
                    customer.MaxNbrOfeBayAccountsAllowed = 20;
                    customer.MaxNbrOfSitesAllowed = 15;
                    customer.MaxNbrOfActiveListingsAllowed = 100000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 150)
                {
                    // Inside the outer block the total is already at least 150, so this innermost
                    // test matches any amount from 150 up to 200.
                    customer.MaxNbrOfeBayAccountsAllowed = 15;
                    customer.MaxNbrOfSitesAllowed = 12;
                    customer.MaxNbrOfActiveListingsAllowed = 50000;
                }
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                // Below an enterprise total of 150, the level sets the limits with the same
                // figures as the Plan3 non-enterprise branches.
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;

                customer.MaxNbrOfActiveListingsAllowed = 25000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 5;

                customer.MaxNbrOfActiveListingsAllowed = 10000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 5000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;

                customer.MaxNbrOfActiveListingsAllowed = 2500;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 1000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Beginner)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 500;
            }
            else
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;

                customer.MaxNbrOfActiveListingsAllowed = 250;
            }
        }

        /// <summary>
        /// Tiers the limits by one amount rather than by level. The amount comes first and the
        /// customer second, the reverse of the parameter order in the Plan methods.
        /// </summary>
        private static void FinalizeSubscriptionBasedOnNumberOfActiveListings(decimal maxSubscriptionAmount, Customer customer)
        {
            // The list is cleared and then refilled with every name in the Feature enum. Whatever
            // the tier, the customer ends up with each feature name once, and earlier entries are
            // dropped.
            customer.AvailableFeaures.Clear();
            var features = Enum.GetNames(typeof(Feature));
            foreach (string feature in features)
            {
                customer.AvailableFeaures.Add(feature);
            }

            // The thresholds run from the highest down, and the first match wins. For example, 40
            // fails the 75, 60 and 45 tests and passes 35, giving 5000 listings, three accounts
            // and two sites.
            if (maxSubscriptionAmount >= 75)
            {
                // 2147483647 is int.MaxValue, used here as an unlimited listing cap.
                customer.MaxNbrOfActiveListingsAllowed = 2147483647;
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;
            }
            else if (maxSubscriptionAmount >= 60)
            {
                customer.MaxNbrOfActiveListingsAllowed = 10000;
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 3;
            }
            else if (maxSubscriptionAmount >= 45)
            {
                customer.MaxNbrOfActiveListingsAllowed = 7500;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 35)
            {
                //$35 a month

                customer.MaxNbrOfActiveListingsAllowed = 5000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 30)
            {
                //$30 a month
                customer.MaxNbrOfActiveListingsAllowed = 2500;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 25)
            {
                //$25 a month

                customer.MaxNbrOfActiveListingsAllowed = 1000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 20)
            {
                //$20 a month
                customer.MaxNbrOfActiveListingsAllowed = 500;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 15)
            {
                //$15 a month
                customer.MaxNbrOfActiveListingsAllowed = 250;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 10)
            {
                //$10 a month
                customer.MaxNbrOfActiveListingsAllowed = 100;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (maxSubscriptionAmount >= 5)
            {
                //$5 a month
                customer.MaxNbrOfActiveListingsAllowed = 50;
                // This is the lowest tier. An amount under 5, including zero or a negative value,
                // matches no branch, so the three limits keep whatever values the customer already
                // had, while the feature list is still rebuilt.
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 1;
            }
        }

        /// <summary>
        /// Returns true only when at least one active or trialing subscription maps to a level
        /// other than NoLogo. A null or empty subscription list returns false before the customer
        /// is touched at all. Otherwise it can change BillingMethod, HasSubscribedForNoLogo,
        /// CurrentSubscriptionLevel and BillingPlanId, and, through the finalize call, the three
        /// limits.
        /// </summary>
        private bool ProcessStripeSubscriptions(Customer customer)
        {
            if (customer.StripeSubscriptions == null || customer.StripeSubscriptions.Count == 0)
            {
                return false;
            }

            bool foundActiveSubscription = false;
            decimal totalMonthlySubscriptionAmountForEnterprise = 0;
            // This is set before any subscription is examined. A customer whose subscriptions are
            // all inactive or NoLogo therefore still ends with Stripe billing, even though the
            // method returns false.
            customer.BillingMethod = BillingMethod.Stripe;
            // Runs once, with the customer's id, before any price id is looked up in the loop.
            SetStripeConfiguration(customer.CustomerId);
            foreach (StripeSubscription stripeSubscription in customer.StripeSubscriptions)
            {
                // The status is compared case-insensitively with the enum member names, so
                // "Active" and "TRIALING" both pass. Any other status string skips the
                // subscription without affecting the level, the total or the flags.
                if ((!stripeSubscription.Status.Equals(StripeSubscriptionStatusEnum.active.ToString(), StringComparison.InvariantCultureIgnoreCase)) &&
                (!stripeSubscription.Status.Equals(StripeSubscriptionStatusEnum.trialing.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    //it's not in an active or pending start
                    continue;
                }

                // Maps the subscription's Plan value to a level, passing the class's sandbox-mode
                // setting along to the lookup.
                var subscription = DataAccess.Helpers.GetSubscriptionForPriceId(stripeSubscription.Plan, StripeApiSandboxMode);
                // NoLogo only sets its flag and then continues, before foundActiveSubscription is
                // set. It never counts as an active plan and never changes the level or the
                // enterprise total.
                if (subscription == SubscriptionLevelEnum.NoLogo)
                {
                    customer.HasSubscribedForNoLogo = true;
                    continue;
                }

                // This is set for any mapped level other than NoLogo, even one that matches none
                // of the branches below. Such a level still makes the method return true and run
                // the finalize step.
                foundActiveSubscription = true;
                if (subscription == SubscriptionLevelEnum.Beginner)
                {
                    // Each branch only raises the level, never lowers it, comparing by the enum's
                    // underlying values. The result is therefore the greatest level among the
                    // active subscriptions, whatever their order. A starting value from the caller
                    // that is already higher is kept.
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Beginner)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Beginner;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Bronze)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Bronze)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Bronze;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Silver)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Silver)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Silver;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Gold)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Gold)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Gold;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Platinum)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Platinum)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Platinum;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Diamond)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Diamond)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Diamond;
                    }
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise125)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise125)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise125;
                    }

                    // Enterprise amounts add up across subscriptions, while the level keeps only
                    // the greatest. Each EnterpriseN branch adds N. For example, two Enterprise125
                    // subscriptions leave the level at Enterprise125 with a total of 250.
                    totalMonthlySubscriptionAmountForEnterprise += 125;
                }

                else if (subscription == SubscriptionLevelEnum.Enterprise150)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise150)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise150;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 150;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise200)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise200)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise200;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 200;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise250)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise250)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise250;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 250;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise300)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise300)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise300;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 300;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise400)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise400)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise400;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 400;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise500)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise500)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise500;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 500;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise1000)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise1000)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise1000;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 1000;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise1500)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise1500)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise1500;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 1500;
                }
                else if (subscription == SubscriptionLevelEnum.Enterprise2000)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise2000)
                    {
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise2000;
                    }

                    totalMonthlySubscriptionAmountForEnterprise += 2000;
                }
            }

            // When nothing active was found, BillingPlanId and the three limits are left exactly
            // as they were.
            if (foundActiveSubscription)
            {
                // Caps BillingPlanId at 4 before finalizing. Values of 4 or less are untouched,
                // and a value such as 7 becomes 4.
                if (customer.BillingPlanId > 4)
                {
                    customer.BillingPlanId = 4;
                }

                // Receives the greatest level reached and the summed enterprise amount.
                // Non-enterprise subscriptions add nothing to that amount, so it stays 0 when none
                // of them are Enterprise levels.
                FinalizeSubscriptionBasedOnSubscriptionLevel(customer, totalMonthlySubscriptionAmountForEnterprise);
            }

            // The caller learns only whether a paid level was found. The NoLogo flag and the
            // billing method may have changed even when this returns false.
            return foundActiveSubscription;
        }

        #endregion Private functions
    }
}
