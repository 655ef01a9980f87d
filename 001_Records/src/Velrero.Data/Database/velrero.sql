-- Velrero database schema (PostgreSQL 15). Apply as a superuser:
--   psql -h <host> -p <port> -U postgres -d velrero -f velrero.sql
-- Accounts are PostgreSQL login roles; the client logs in with the account's own name and password.

CREATE SCHEMA IF NOT EXISTS velrero;
GRANT USAGE ON SCHEMA velrero TO PUBLIC;

-- Accounts and groups ------------------------------------------------------------------------------

CREATE TABLE velrero.accounts (
    id                     serial PRIMARY KEY,
    account_name           text NOT NULL UNIQUE,
    first_name             text,
    last_name              text,
    email                  text,
    phone_number           text,
    department             text,
    job_title              text,
    account_locus_wms      text,
    account_locus_terminal text,
    groups                 text[] NOT NULL DEFAULT '{}',
    granted_permissions    text[] NOT NULL DEFAULT '{}',
    superadmin             boolean NOT NULL DEFAULT false,
    is_enabled             boolean NOT NULL DEFAULT true,
    created_at             timestamptz NOT NULL DEFAULT now(),
    updated_at             timestamptz
);

CREATE TABLE velrero.groups (
    id          serial PRIMARY KEY,
    name        text NOT NULL UNIQUE,
    description text
);

CREATE VIEW velrero.v_accounts AS
SELECT id, account_name, first_name, last_name, email, phone_number, department, job_title,
       account_locus_wms, account_locus_terminal, groups, granted_permissions, created_at,
       superadmin, updated_at, is_enabled
FROM velrero.accounts;

GRANT SELECT ON velrero.accounts, velrero.groups, velrero.v_accounts TO PUBLIC;
GRANT UPDATE (first_name, last_name, department, account_locus_wms, account_locus_terminal, updated_at)
    ON velrero.accounts TO PUBLIC;

-- The administration functions run as their owner; only a superadmin account or a superuser may call them.
CREATE FUNCTION velrero.require_admin() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = session_user AND rolsuper)
       AND NOT EXISTS (SELECT 1 FROM velrero.accounts WHERE account_name = session_user AND superadmin) THEN
        RAISE EXCEPTION 'Account "%" is not an administrator.', session_user USING ERRCODE = '42501';
    END IF;
END $$;

CREATE FUNCTION velrero.current_account_get() RETURNS SETOF velrero.v_accounts LANGUAGE sql STABLE AS $$
    SELECT * FROM velrero.v_accounts WHERE account_name = current_user;
$$;

CREATE FUNCTION velrero.current_account_change_password(p_password text) RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
    EXECUTE format('ALTER ROLE %I PASSWORD %L', current_user, p_password);
    RETURN true;
END $$;

CREATE FUNCTION velrero.accounts_create(p_account_name text, p_password text, p_first_name text, p_last_name text)
RETURNS integer LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
DECLARE
    v_id integer;
BEGIN
    PERFORM velrero.require_admin();
    EXECUTE format('CREATE ROLE %I LOGIN PASSWORD %L', p_account_name, p_password);
    INSERT INTO velrero.accounts (account_name, first_name, last_name)
    VALUES (p_account_name, p_first_name, p_last_name)
    RETURNING id INTO v_id;
    RETURN v_id;
END $$;

CREATE FUNCTION velrero.accounts_password_change(p_account_name text, p_password text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    EXECUTE format('ALTER ROLE %I PASSWORD %L', p_account_name, p_password);
    UPDATE velrero.accounts SET updated_at = now() WHERE account_name = p_account_name;
    RETURN true;
END $$;

CREATE FUNCTION velrero.accounts_disable(p_account_name text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    EXECUTE format('ALTER ROLE %I NOLOGIN', p_account_name);
    UPDATE velrero.accounts SET is_enabled = false, updated_at = now() WHERE account_name = p_account_name;
    RETURN true;
END $$;

CREATE FUNCTION velrero.accounts_enable(p_account_name text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    EXECUTE format('ALTER ROLE %I LOGIN', p_account_name);
    UPDATE velrero.accounts SET is_enabled = true, updated_at = now() WHERE account_name = p_account_name;
    RETURN true;
END $$;

CREATE FUNCTION velrero.accounts_access_superadmin(p_account_name text, p_value boolean)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    UPDATE velrero.accounts SET superadmin = p_value, updated_at = now() WHERE account_name = p_account_name;
    RETURN FOUND;
END $$;

CREATE FUNCTION velrero.accounts_access_add(p_account_name text, p_permission text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    UPDATE velrero.accounts
    SET granted_permissions = array_append(array_remove(granted_permissions, p_permission), p_permission),
        updated_at = now()
    WHERE account_name = p_account_name;
    RETURN FOUND;
END $$;

CREATE FUNCTION velrero.accounts_access_remove(p_account_name text, p_permission text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    UPDATE velrero.accounts
    SET granted_permissions = array_remove(granted_permissions, p_permission), updated_at = now()
    WHERE account_name = p_account_name;
    RETURN FOUND;
END $$;

CREATE FUNCTION velrero.accounts_delete(p_account_name text)
RETURNS boolean LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    DELETE FROM velrero.account_preferences WHERE account_name = p_account_name;
    DELETE FROM velrero.accounts WHERE account_name = p_account_name;
    EXECUTE format('DROP ROLE %I', p_account_name);
    RETURN true;
END $$;

CREATE FUNCTION velrero.groups_create(p_name text, p_description text)
RETURNS integer LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
DECLARE
    v_id integer;
BEGIN
    PERFORM velrero.require_admin();
    INSERT INTO velrero.groups (name, description) VALUES (p_name, p_description) RETURNING id INTO v_id;
    RETURN v_id;
END $$;

-- Preferences of the logged-in account --------------------------------------------------------------

CREATE TABLE velrero.account_preferences (
    account_name text NOT NULL,
    key          text NOT NULL,
    value        text NOT NULL DEFAULT '',
    PRIMARY KEY (account_name, key)
);

CREATE FUNCTION velrero.account_preferences_get() RETURNS TABLE (key text, value text)
LANGUAGE sql STABLE SECURITY DEFINER SET search_path = pg_catalog AS $$
    SELECT p.key, p.value FROM velrero.account_preferences p WHERE p.account_name = session_user ORDER BY p.key;
$$;

CREATE FUNCTION velrero.account_preferences_update(p_key text, p_value text)
RETURNS boolean LANGUAGE sql SECURITY DEFINER SET search_path = pg_catalog AS $$
    INSERT INTO velrero.account_preferences (account_name, key, value)
    VALUES (session_user, p_key, p_value)
    ON CONFLICT (account_name, key) DO UPDATE SET value = EXCLUDED.value
    RETURNING true;
$$;

-- Sessions ------------------------------------------------------------------------------------------

-- pg_stat_activity shows other roles' sessions in full only to a superuser: administrators read it through
-- a function that runs as its owner.
CREATE FUNCTION velrero.active_sessions_get() RETURNS SETOF pg_stat_activity
LANGUAGE plpgsql SECURITY DEFINER SET search_path = pg_catalog AS $$
BEGIN
    PERFORM velrero.require_admin();
    RETURN QUERY SELECT * FROM pg_stat_activity WHERE backend_type = 'client backend';
END $$;

CREATE VIEW velrero.v_active_sessions AS
SELECT a.first_name, a.last_name, s.usename::text AS account_name, a.department, s.state, s.application_name,
       s.datname::text AS database_name, s.client_addr, s.client_port, s.pid
FROM velrero.active_sessions_get() s
LEFT JOIN velrero.accounts a ON a.account_name = s.usename;

GRANT SELECT ON velrero.v_active_sessions TO PUBLIC;

-- Logs ----------------------------------------------------------------------------------------------

CREATE TABLE velrero.app_logs (
    error_id           text PRIMARY KEY,
    occurred_at        timestamp NOT NULL,
    level              text NOT NULL,
    application_name   text NOT NULL,
    app_version        text NOT NULL,
    instance_id        text NOT NULL,
    user_name          text NOT NULL,
    machine_name       text NOT NULL,
    os_version         text NOT NULL,
    current_page_title text,
    current_page       text,
    source             text NOT NULL,
    operation          text NOT NULL,
    is_unhandled       boolean NOT NULL,
    message            text NOT NULL,
    reported_message   text,
    exception_type     text,
    exception_text     text,
    context            text,
    exception_data     text
);

CREATE TABLE velrero.client_error_logs (
    id                  bigserial PRIMARY KEY,
    occurred_at_utc     timestamptz NOT NULL,
    error_id            text NOT NULL,
    level               text NOT NULL,
    is_fatal            boolean NOT NULL,
    is_unhandled        boolean NOT NULL,
    application_name    text,
    application_version text,
    build_date          text,
    instance_id         text,
    user_name           text,
    machine_name        text,
    os_version          text,
    process_id          integer NOT NULL,
    thread_id           integer NOT NULL,
    source              text,
    operation           text,
    exception_type      text,
    message             text,
    stack_trace         text,
    inner_exception     text,
    error_data          text,
    remote_address      text,
    context_json        jsonb,
    payload_json        jsonb NOT NULL
);

CREATE TABLE velrero.log_data_changes (
    id           bigserial PRIMARY KEY,
    changed_at   timestamp NOT NULL DEFAULT localtimestamp,
    action_type  text NOT NULL,
    account_name text NOT NULL DEFAULT current_user,
    table_name   text NOT NULL,
    key_name     text,
    key_value    text,
    value_before jsonb,
    value_after  jsonb
);

GRANT SELECT, INSERT ON velrero.app_logs, velrero.client_error_logs TO PUBLIC;
GRANT USAGE ON SEQUENCE velrero.client_error_logs_id_seq TO PUBLIC;
GRANT SELECT ON velrero.log_data_changes TO PUBLIC;

-- Services, products and test data ----------------------------------------------------------------

CREATE TABLE velrero.services (
    name                       text PRIMARY KEY,
    display_name               text,
    caption                    text,
    description                text,
    status                     text,
    state                      text,
    started                    boolean,
    process_id                 integer,
    exit_code                  integer,
    service_specific_exit_code integer,
    start_mode                 text,
    start_name                 text,
    error_control              text,
    delayed_auto_start         boolean,
    accept_pause               boolean,
    accept_stop                boolean,
    path_name                  text
);

CREATE TABLE velrero.products (
    artnr                      text PRIMARY KEY,
    article_name               text,
    sales_class                text,
    input_group                text,
    article_dimensions_checked timestamp,
    last_received              timestamp,
    best_before_date_used      text,
    best_before_date_mix       text,
    price_nl                   numeric,
    price_de                   numeric,
    price_hc                   numeric,
    packaging_su               text,
    su_quantity                integer,
    su_weight_gross            numeric,
    su_weight_net              numeric,
    su_length                  numeric,
    su_height                  numeric,
    su_width                   numeric,
    su_volume                  numeric,
    su_stack_limit             integer,
    su_nest_volume             numeric,
    su_nest_max                integer,
    su_stackability            text,
    su_fragile                 text,
    su_keep_upright            text,
    packaging_pu               text,
    pu_quantity                integer,
    pu_weight_gross            numeric,
    pu_weight_net              numeric,
    pu_length                  numeric,
    pu_height                  numeric,
    pu_width                   numeric,
    pu_volume                  numeric,
    pu_stack_limit             integer,
    pu_nest_volume             numeric,
    pu_nest_max                integer,
    pu_stackability            text,
    pu_fragile                 text,
    pu_keep_upright            text,
    packaging_hn               text,
    hn_quantity                integer,
    hn_weight_gross            numeric,
    hn_weight_net              numeric,
    hn_length                  numeric,
    hn_height                  numeric,
    hn_width                   numeric,
    hn_volume                  numeric,
    hn_stack_limit             integer,
    hn_nest_volume             numeric,
    hn_nest_max                integer,
    hn_stackability            text,
    hn_fragile                 text,
    hn_keep_upright            text,
    su_eans                    text,
    pu_eans                    text,
    hn_eans                    text,
    article_parameters_text    text,
    archival                   boolean NOT NULL DEFAULT false,
    last_event_date            timestamp
);

-- Written by Velrero.Services.ImageSync: one row per source image.
CREATE TABLE velrero.products_images (
    id                   bigserial PRIMARY KEY,
    relative_path        text NOT NULL UNIQUE,
    article_number       text,
    file_name            text NOT NULL,
    source_length        bigint NOT NULL,
    source_last_write_at timestamptz NOT NULL,
    updated_at           timestamptz NOT NULL
);

CREATE TABLE velrero.dapper_test_types (
    id              serial PRIMARY KEY,
    int_col         integer NOT NULL,
    bigint_col      bigint NOT NULL,
    smallint_col    smallint NOT NULL,
    decimal_col     numeric(18, 4) NOT NULL,
    real_col        real NOT NULL,
    double_col      double precision NOT NULL,
    bool_col        boolean NOT NULL,
    text_col        text,
    varchar_col     varchar(100),
    char_col        char(10),
    date_col        date NOT NULL,
    time_col        time NOT NULL,
    timestamp_col   timestamp NOT NULL,
    bytea_col       bytea,
    uuid_col        uuid NOT NULL,
    json_col        json,
    jsonb_col       jsonb,
    money_col       money NOT NULL,
    interval_col    interval NOT NULL,
    test_text_col01 text,
    test_text_col02 text,
    test_text_col03 text,
    test_text_col04 text,
    test_text_col05 text,
    test_text_col06 text
);

GRANT SELECT ON velrero.services, velrero.products, velrero.dapper_test_types TO PUBLIC;
GRANT SELECT, INSERT, UPDATE, DELETE ON velrero.products_images TO PUBLIC;
GRANT USAGE ON SEQUENCE velrero.products_images_id_seq TO PUBLIC;
