-- Tables, views and functions the client reads and writes through PostgreSQLAccessor.
-- Columns are named after the public fields of the DB* row classes (TableName() gives the table).
-- Ids and dates are text, as the client builds and parses them as strings.

create table campaign (
    campaign text primary key,
    campaignname text,
    campaigntype text,
    date text,
    description text,
    party text
);

create table sessionisincampaign (
    session text not null,
    campaign text not null references campaign on delete cascade,
    date text,
    sessionname text,
    sessiondescription text,
    sessionnumber integer,
    isactive boolean,
    containssubscriptionassets boolean,
    primary key (campaign, session)
);

create table campaignincludesencounter (
    campaign text not null references campaign on delete cascade,
    encounter text not null,
    encountername text,
    product text,
    asset text,
    usedproductversion integer,
    gmnote text,
    primary key (campaign, encounter)
);

-- campaign1 is the session's campaign, campaign2 the encounter's.
create table encounterinsession (
    campaign1 text not null,
    campaign2 text not null,
    encounter text not null,
    session text not null,
    dataset text,
    imagetarget text,
    isvisible boolean,
    "order" integer,
    foreign key (campaign1, session) references sessionisincampaign (campaign, session) on delete cascade,
    foreign key (campaign2, encounter) references campaignincludesencounter (campaign, encounter) on delete cascade
);

create view sessionencounter as
    select e.encounter, s.campaign1 as campaign, e.encountername, e.product, e.asset, s.session,
           s.dataset, s.imagetarget, s.isvisible, e.usedproductversion, s."order"
    from encounterinsession s
    join campaignincludesencounter e on e.campaign = s.campaign2 and e.encounter = s.encounter;

create table stateinencounter (
    text text,
    stateid text not null,
    variant text,
    campaign text not null,
    encounter text not null,
    statename text,
    avrr integer,
    rotation integer,
    variantindex integer,
    primary key (campaign, encounter, stateid),
    foreign key (campaign, encounter) references campaignincludesencounter on delete cascade
);

-- The encounter editor reposts all of an encounter's states here: a row that exists is updated.
create view encounterstate as select * from stateinencounter;

create function encounterstate_upsert() returns trigger language plpgsql as $$
begin
    insert into stateinencounter values (new.*)
    on conflict (campaign, encounter, stateid) do update set
        text = excluded.text, variant = excluded.variant, statename = excluded.statename,
        avrr = excluded.avrr, rotation = excluded.rotation, variantindex = excluded.variantindex;
    return new;
end $$;

create trigger encounterstate_insert instead of insert on encounterstate
    for each row execute function encounterstate_upsert();

create table interactableinstate (
    encounter text not null,
    interactable text,
    stateid text,
    campaign text not null,
    foreign key (campaign, encounter) references campaignincludesencounter on delete cascade
);

create table defaultencounterstate (
    asset text primary key,
    defaultencounter text,
    campaign text,
    foreign key (campaign, defaultencounter) references campaignincludesencounter on delete cascade
);

-- A content uploader posts an asset's new default state here: it replaces the one before.
create function defaultencounterstate_replace() returns trigger language plpgsql as $$
begin
    delete from defaultencounterstate where asset = new.asset;
    return new;
end $$;

create trigger defaultencounterstate_insert before insert on defaultencounterstate
    for each row execute function defaultencounterstate_replace();

create table campaignlinkstoconnectioncode (
    connectioncode integer primary key,
    campaign text not null references campaign on delete cascade,
    creationdate text
);

create table productasset (
    product text not null,
    asset text not null,
    modeltype text,
    primary key (product, asset)
);

create table assethasvariant (
    variant text not null,
    asset text not null,
    isapproach boolean,
    primary key (asset, variant)
);

create table assethasvarianthasinteractable (
    variant text not null,
    asset text not null,
    interactable text not null,
    primary key (asset, variant, interactable)
);

create table product (
    product text primary key,
    genre text,
    date text,
    name text,
    productcategory text,
    productversion integer,
    setting text,
    isfree boolean,
    description text
);

create table "User" (
    "user" text primary key,
    accounttype text,
    subscriptionperiod text,
    subscriptionstatus text,
    subscriptiontype text,
    subscriptiontier text,
    visibleaccountname text,
    email text,
    messagingpublickey text,
    wallet integer
);

create table transaction (
    transaction text primary key,
    fiatcurrency text,
    fiatcurrencyvalue text,
    pointintime text,
    subscription text,
    "user" text,
    store text
);

create table productinstancetransaction (
    productinstance text primary key,
    product text,
    transaction text
);

create table subscriptionpurchase (
    "user" text,
    transaction text,
    store text,
    productinstance text,
    product text,
    subscriptionperiod text,
    subscriptionstatus text,
    appletransaction text
);

create table promocodehasproduct (
    promocode text not null,
    product text not null,
    startdate text,
    enddate text,
    discount real,
    discounttype text,
    xsollaplanid text,
    primary key (promocode, product)
);

-- Events posted to the analytics URI: the last path segment and the posted object.
create table analyticsevent (
    id bigserial primary key,
    eventname text not null,
    received timestamptz not null default now(),
    data jsonb
);

-- Released app versions; status names how strongly an update to it is asked for (Mandatory, Optional).
create table appversion (
    appversion text,
    appbundlecode integer,
    status text,
    buildtype text,
    iosappversion text
);

-- Assets every install downloads from storage (requiredasset is the storage path), with the current version.
create table requiredasset (
    requiredasset text primary key,
    versionnumber integer,
    downloadlink text
);

-- An id as the client builds them: the user id followed by the current time in .NET ticks.
create function tickid(_user text) returns text language sql as $$
    select _user || ((extract(epoch from clock_timestamp()) * 10000000)::bigint + 621355968000000000)::text
$$;

create function nowtext() returns text language sql as $$
    select to_char(localtimestamp, 'YYYY-MM-DD HH24:MI:SS')
$$;

-- Products whose release date has come (non-developer accounts see these).
create view datefilteredproduct as
    select * from product where date is null or date <= nowtext();

-- Copies an encounter with its states and active interactables into a campaign under a new id.
create function copyencounterrows(_fromcampaign text, _encounter text, _tocampaign text, _newencounter text, _name text)
returns void language sql as $$
    insert into campaignincludesencounter
        select _tocampaign, _newencounter, coalesce(_name, encountername), product, asset, usedproductversion, gmnote
        from campaignincludesencounter where campaign = _fromcampaign and encounter = _encounter;
    insert into stateinencounter
        select text, stateid, variant, _tocampaign, _newencounter, statename, avrr, rotation, variantindex
        from stateinencounter where campaign = _fromcampaign and encounter = _encounter;
    insert into interactableinstate
        select _newencounter, interactable, stateid, _tocampaign
        from interactableinstate where campaign = _fromcampaign and encounter = _encounter;
$$;

-- Copies a campaign with its sessions, encounters, states and session placements; returns the new id.
create function copycampaign(oldcampaignid text, userid text) returns text language plpgsql as $$
declare
    newid text := tickid(userid);
begin
    insert into campaign
        select newid, campaignname || ' (Copy)', campaigntype, nowtext(), description, party
        from campaign where campaign = oldcampaignid;
    if not found then
        raise exception 'campaign % does not exist', oldcampaignid;
    end if;
    insert into sessionisincampaign
        select session, newid, date, sessionname, sessiondescription, sessionnumber, isactive, containssubscriptionassets
        from sessionisincampaign where campaign = oldcampaignid;
    perform copyencounterrows(oldcampaignid, encounter, newid, encounter, null)
        from campaignincludesencounter where campaign = oldcampaignid;
    insert into encounterinsession
        select newid, case when campaign2 = oldcampaignid then newid else campaign2 end,
               encounter, session, dataset, imagetarget, isvisible, "order"
        from encounterinsession where campaign1 = oldcampaignid;
    return newid;
end $$;

-- Copies a session and its encounter placements within its campaign; returns the new session id.
create function copysession(oldcampaignid text, oldsessionid text, userid text) returns text language plpgsql as $$
declare
    newid text := tickid(userid);
begin
    insert into sessionisincampaign
        select newid, campaign, nowtext(), sessionname || ' (Copy)', sessiondescription, sessionnumber, isactive, containssubscriptionassets
        from sessionisincampaign where campaign = oldcampaignid and session = oldsessionid;
    if not found then
        raise exception 'session % of campaign % does not exist', oldsessionid, oldcampaignid;
    end if;
    insert into encounterinsession
        select campaign1, campaign2, encounter, newid, dataset, imagetarget, isvisible, "order"
        from encounterinsession where campaign1 = oldcampaignid and session = oldsessionid;
    return newid;
end $$;

-- Copies an encounter within its campaign; returns the new encounter id.
create function copyencounter(oldcampaignid text, oldencounterid text, userid text) returns text language plpgsql as $$
declare
    newid text := tickid(userid);
begin
    if not exists (select 1 from campaignincludesencounter where campaign = oldcampaignid and encounter = oldencounterid) then
        raise exception 'encounter % of campaign % does not exist', oldencounterid, oldcampaignid;
    end if;
    perform copyencounterrows(oldcampaignid, oldencounterid, oldcampaignid, newid,
        (select encountername || ' (Copy)' from campaignincludesencounter where campaign = oldcampaignid and encounter = oldencounterid));
    return newid;
end $$;

-- Copies an encounter into another campaign; false when the encounter or the campaign is missing.
create function copyencounterbetweencampaigns(userid text, campaignid text, oldcampaignid text, oldencounterid text)
returns boolean language plpgsql as $$
begin
    if not exists (select 1 from campaign where campaign = campaignid)
        or not exists (select 1 from campaignincludesencounter where campaign = oldcampaignid and encounter = oldencounterid) then
        return false;
    end if;
    perform copyencounterrows(oldcampaignid, oldencounterid, campaignid, tickid(userid), null);
    return true;
end $$;

-- The products a user can see: all for developer and content uploader accounts, else the released ones.
create function return_products(userid text) returns setof product language sql stable as $$
    select * from product p
    where (select accounttype from "User" where "user" = userid) in ('Developer', 'ContentUploader')
       or p.date is null or p.date <= nowtext()
$$;

-- A new join code for a campaign.
create function generatecampaignshortcode(campaignid text) returns integer language plpgsql as $$
declare
    code integer;
begin
    loop
        code := 100000 + floor(random() * 900000)::integer;
        exit when not exists (select 1 from campaignlinkstoconnectioncode where connectioncode = code);
    end loop;
    insert into campaignlinkstoconnectioncode values (code, campaignid, nowtext());
    return code;
end $$;
